using System.Collections.Generic;

namespace JalvaRel.Management
{
    public class TemplateTreeItem
    {
        /// <summary>
        /// Название устройства
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Текущее отображиемое имя
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Развернут ли текущий узел
        /// </summary>
        public bool IsExpanded { get; set; }
        /// <summary>
        /// Подчиненные устройства
        /// </summary>
        public List<ExportDevice> Children { get => _children; set => _children = value; }
        /// <summary>
        /// Starts as an empty list, so Children is not null unless a caller assigns null.
        /// </summary>
        private List<ExportDevice> _children = new List<ExportDevice>();
    }
}

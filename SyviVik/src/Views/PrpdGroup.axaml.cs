/*
 * Lays out one bordered PrpdControl per PrpdModel in a near-square grid ordered by channel.
 * Assigning Model moves the CollectionChanged subscription from the old collection to the new one
 * and calls Reset, and every later collection change calls Reset again. Reset rebuilds the grid
 * only when the sorted channel list differs from Existing. It then sets each control's DataContext
 * to the model with its channel, and the control's "Prpd" binding supplies the data.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using JalvaRel.Wdm.DataModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SyviVik.Views
{
    public class PrpdGroup : UserControl
    {
        public static readonly StyledProperty<ObservableCollection<PrpdModel>> ModelProperty
                                                    = AvaloniaProperty.Register<PrpdGroup, ObservableCollection<PrpdModel>>(nameof(Model));

        /// <summary>
        /// Sorted channel numbers of the controls now in the grid, compared with the collection to
        /// decide whether a rebuild is needed.
        /// </summary>
        public List<int> Existing { get; } = new List<int>();
        public Grid Root { get; }
        public List<PrpdControl> PrpdControls { get; } = new List<PrpdControl>();

        static PrpdGroup()
        {
            PrpdGroup.ModelProperty.Changed.AddClassHandler<PrpdGroup>(PrpdGroup.ModelChanged);
        }

        public PrpdGroup()
        {
            this.InitializeComponent();

            this.Root = this.Find<Grid>("groupRoot");
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public ObservableCollection<PrpdModel> Model
        {
            get { return GetValue(PrpdGroup.ModelProperty); }
            set { SetValue(PrpdGroup.ModelProperty, value); }
        }

        static void ModelChanged(AvaloniaObject d, AvaloniaPropertyChangedEventArgs e)
        {
            (d as PrpdGroup).OnModelChanged(e.OldValue as ObservableCollection<PrpdModel>);
        }

        /// <summary>
        /// Unsubscribing the old collection stops a replaced collection from still calling Reset
        /// here. Exceptions are swallowed.
        /// </summary>
        private void OnModelChanged(ObservableCollection<PrpdModel> old)
        {
            try
            {
                if (old is not null)
                {
                    old.CollectionChanged -= this.Model_CollectionChanged;
                }

                if (this.Model is not null)
                {
                    this.Model.CollectionChanged += this.Model_CollectionChanged;
                }

                this.Reset();
            }
            catch { }
        }

        private void Reset()
        {
            try
            {
                if (Model is null)
                {
                    Root.Children.Clear();
                    this.Existing.Clear();
                    this.PrpdControls.Clear();
                    return;
                }
                else if (!this.Existing.OrderBy(i => i).SequenceEqual(this.Model.Select(j => j.Channel).OrderBy(j => j)))
                {
                    this.Existing.Clear();
                    this.Existing.AddRange(this.Model.Select(j => j.Channel).OrderBy(j => j));

                    this.PrpdControls.Clear();

                    Root.RowDefinitions.Clear();
                    Root.ColumnDefinitions.Clear();
                    Root.Children.Clear();

                    var rest = Model.OrderBy(i => i.Channel).ToList();

                    // Rows start at floor(√n) and columns at n / rows + n % rows; e.g. 5 items
                    // give 2 rows and 2 + 1 = 3 columns.
                    var rows = Math.Max(1, (int)Math.Sqrt(rest.Count));
                    var cols = Math.Max(((rest.Count / rows) + (rest.Count % rows)), 1);

                    // Drops a row when the other rows already hold every item; e.g. 23 items start
                    // at 4 × 8, and 32 − 8 = 24 ≥ 23 leaves 3 × 8. Zero items end as 1 × 1.
                    if ((rows * cols) - cols >= rest.Count)
                    {
                        rows = Math.Max(rows - 1, 1);
                    }

                    // A single row or column needs no definitions, because a Grid without them has
                    // one cell.
                    if (rows > 1)
                    {
                        for (int i = 0; i < rows; i++)
                        {
                            Root.RowDefinitions.Add(new RowDefinition());
                        }
                    }

                    if (cols > 1)
                    {
                        for (int i = 0; i < cols; i++)
                        {
                            Root.ColumnDefinitions.Add(new ColumnDefinition());
                        }
                    }

                    // Fills cells row by row, each time taking the head of the channel-sorted
                    // list. Once the list runs out, the break ends the current row and later rows
                    // find it empty too.
                    for (int i = 0; i < rows; i++)
                    {
                        for (int j = 0; j < cols; j++)
                        {
                            var m = rest.FirstOrDefault();
                            if (m is null)
                            {
                                break;
                            }

                            var prpdControl = new PrpdControl
                            {
                                Margin = new Thickness(2),
                                Channel = m.Channel
                            };
                            // The binding resolves against the DataContext set in the loop below,
                            // not against this group.
                            prpdControl.Bind(PrpdControl.ModelProperty, new Avalonia.Data.Binding("Prpd"));

                            var control = new Border()
                            {
                                Margin = new Thickness(3),
                                BorderBrush = Avalonia.Media.Brushes.LightGray,
                                BorderThickness = new Thickness(1),
                                CornerRadius = new CornerRadius(3),
                                Child = prpdControl
                            };
                            control.SetValue(Grid.RowProperty, i);
                            control.SetValue(Grid.ColumnProperty, j);
                            Root.Children.Add(control);
                            this.PrpdControls.Add(prpdControl);
                            rest.RemoveAt(0);
                        }
                    }
                }

                // Runs after a rebuild and also when channels are unchanged, so replaced items
                // with the same channels are rebound without rebuilding the grid.
                foreach (var prpd in this.Model)
                {
                    var c = this.PrpdControls.FirstOrDefault(c => c.Channel == prpd.Channel);
                    if (c is not null)
                    {
                        c.DataContext = prpd;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Every kind of change, whether add, remove, replace, move or reset, takes the same path
        /// through Reset.
        /// </summary>
        private void Model_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.Reset();
        }
    }
}

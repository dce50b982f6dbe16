namespace JalvaRel.Utils
{
    /// <summary>
    /// Kind of equipment an object stands for (its EQUIPMENT_TYPE setting, stored as the number).
    /// </summary>
    public enum GeneralEquipmentType
    {
        NetworkUnknown = 0
    }
}

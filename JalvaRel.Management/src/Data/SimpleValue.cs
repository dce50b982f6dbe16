namespace JalvaRel.Data
{
    /// <summary>
    /// The value a register shows; nothing in the library reads it yet.
    /// </summary>
    public class SimpleValue
    {
    }
}

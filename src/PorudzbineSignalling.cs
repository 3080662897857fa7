namespace SolviTec
{
    /// <summary>
    /// An order signalled for task assignment.
    /// </summary>
    public class PorudzbineSignalling
    {
    }
}

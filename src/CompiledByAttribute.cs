/// <summary>
/// Attribute that takes one string argument, which its empty constructor discards.
/// </summary>
internal class CompiledByAttribute : System.Attribute
{
    public CompiledByAttribute(string e)
    {
    }
}

namespace TE
{
    class ScriptExtensions
    {
    }
}

namespace TE
{
    ///<summary>Use this interface if you dont want your object to have its Entity -> IsXPosFlipped property set to true automatically when your parent entity template is placed in negative X axis location in world editor.</summary>
    public interface IDontFlipXOnEditor
    {
        void OnFlipXScale();

        bool IsXPosFlipped { get; }
    }
}

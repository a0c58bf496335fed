namespace TE
{
    /// <summary>
    /// NOTE: make sure to register your object in this.myShipStatsPrivate.Initialize() !!!
    /// </summary>
    public interface IGlobalProgressChangeListener
    {
        bool IsGlobal { get; }
        void OnLevelStart();
    }
}

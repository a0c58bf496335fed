namespace TE
{
    /// <summary>
    /// A piece of playtest telemetry. A new piece adds itself to the log that Logger names, if any.
    /// </summary>
    public abstract class TestData
    {
        public static TestDataLogger Logger { get; set; }

        protected void AddToLog()
        {
            if (Logger != null)
            {
                Logger.Log(this);
            }
        }
    }
}

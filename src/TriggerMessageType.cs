namespace TE
{
    public enum TriggerMessageType : short
    {
        None = -1, //Should never be used
        LiftGoUp = 0,
        LiftGoDown = 1,
        AnimatedSkeletonStart = 3
    }
}

namespace TE
{
    /// <summary>
    /// A value between 0 and 1 that moves towards 1 after FadeIn and towards 0 after FadeOut,
    /// FadeSpeedMultiplier units a second, as UpdateFade is called.
    /// </summary>
    public class ValueFader
    {
        private float target;

        public float Value { get; private set; }
        public float FadeSpeedMultiplier = 1.0f;

        public void SetValue(float value)
        {
            Value = Matf.ClampToZeroOneRange(value);
            target = Value;
        }

        public void FadeIn()
        {
            target = 1.0f;
        }

        public void FadeOut()
        {
            target = 0.0f;
        }

        public void UpdateFade(float deltaTime)
        {
            float step = deltaTime * FadeSpeedMultiplier;
            Value = Value < target ? System.Math.Min(target, Value + step) : System.Math.Max(target, Value - step);
        }
    }
}

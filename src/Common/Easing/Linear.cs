namespace Common.Easing
{
    /// <summary>
    /// Easing curves take (time, begin, change, duration) and return begin at time 0 and begin +
    /// change at time duration.
    /// </summary>
    public static class Linear
    {
        public static float EaseInOut(float time, float begin, float change, float duration)
        {
            return change * time / duration + begin;
        }
    }
}

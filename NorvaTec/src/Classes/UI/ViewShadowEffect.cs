namespace NorvaTec.Classes.UI
{
    /// <summary>
    /// The shared half of the shadow effect; its platform half is ShadowEffect (NorvaTecClassesUI), joined in
    /// MauiProgram.
    /// </summary>
    public class ViewShadowEffect : RoutingEffect
    {
        public float DistanceX { get; set; }
        public float DistanceY { get; set; }
        public float Radius { get; set; }
        public Color Color { get; set; }
    }
}

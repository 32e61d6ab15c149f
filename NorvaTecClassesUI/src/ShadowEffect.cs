using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using NorvaTec;
using NorvaTec.Classes.UI;
using Microsoft.Maui.Controls.Platform;
using Color = Android.Graphics.Color;
using View = Android.Views.View;

namespace NorvaTec.Classes.UI
{
    /// <summary>
    /// MAUI calls OnAttached when this effect is added to an element, and OnDetached when
    /// it is removed.
    /// </summary>
    public class ShadowEffect : PlatformEffect
    {
        /// <summary>
        /// Leaves the native view unchanged, so no shadow is drawn.
        /// </summary>
        protected override void OnAttached()
        {
        }

        protected override void OnDetached()
        {
        }
    }
}

/*
 * Adds a numeric badge to one toolbar item of a MAUI page on Android. SetBadge queues its work on
 * the main thread and goes from the page's native view to its activity. It finds the toolbar by
 * the action_bar id or, failing that, by FindToolbar's search of the whole window. It then badges
 * the view of the menu item at the ToolbarItem's position in page.ToolbarItems.
 */
using Android.Widget;
using Android.Views;
using NorvaTec.Services;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Controls;
using AndroidX.AppCompat.Widget;
using Google.Android.Material.Badge;

namespace NorvaTec.Droid.Services
{
    public class ToolbarItemBadgeService : IToolbarItemBadgeService
    {
        public void SetBadge(Page page, ToolbarItem item, string value, Color backgroundColor, Color textColor, bool filled = true, float fontSize = 11)
        {
            // Returns at once; the badge appears only after the queued work runs on the UI thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var platformView = page?.Handler?.PlatformView as Android.Views.View;
                    if (platformView == null)
						return;

                    var activity = platformView.Context as Android.App.Activity;
                    if (activity == null)
						return;

                    var toolbar = activity.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Microsoft.Maui.Resource.Id.action_bar);
                    if (toolbar == null)
                    {
                        var rootView = activity.Window.DecorView.RootView;
                        toolbar = FindToolbar(rootView);
                    }

                    // A null or empty value adds no badge, and an exception from any later step,
                    // such as text int.Parse cannot read, is swallowed so no badge is shown.
                    if (toolbar != null && !string.IsNullOrEmpty(value))
                    {
                        // Menu order must match page.ToolbarItems: for the third item itemIndex is
                        // 2, so the menu needs at least 3 entries.
                        int itemIndex = page.ToolbarItems.IndexOf(item);
						if (toolbar.Menu.Size() > itemIndex)
						{
							var menuItem = toolbar.Menu.GetItem(itemIndex);
							var badgeDrawable = BadgeDrawable.Create(activity);
							badgeDrawable.Number = int.Parse(value);
							badgeDrawable.BackgroundColor = backgroundColor.ToPlatform();
							badgeDrawable.BadgeTextColor = textColor.ToPlatform();
                            badgeDrawable.HorizontalOffset = 32;
                            badgeDrawable.VerticalOffset = 16;

							// Attach badge to the menu item
							Android.Views.View itemView = toolbar.FindViewById(menuItem.ItemId);
							if (itemView != null)
							{
								BadgeUtils.AttachBadgeDrawable(badgeDrawable, itemView);
							}
						}
                    }
                }
                catch (System.Exception) { return; }
            });
        }

        /// <summary>
        /// Depth-first: a view is checked before its children, children are checked in index order,
        /// and the first Toolbar found wins; null if there is none.
        /// </summary>
        private AndroidX.AppCompat.Widget.Toolbar FindToolbar(Android.Views.View view)
        {
            if (view is AndroidX.AppCompat.Widget.Toolbar toolbar)
                return toolbar;

            if (view is Android.Views.ViewGroup viewGroup)
            {
                for (int i = 0; i < viewGroup.ChildCount; i++)
                {
                    var child = viewGroup.GetChildAt(i);
                    var result = FindToolbar(child);
                    if (result != null)
                        return result;
                }
            }

            return null;
        }
    }
}

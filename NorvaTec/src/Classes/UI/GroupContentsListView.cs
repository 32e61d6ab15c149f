/*
 * A ListView whose caching strategy depends on the platform: iOS retains cell elements and all
 * other platforms recycle them. The strategy comes from a static method because it has to be
 * passed to the base constructor.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace NorvaTec.Classes.UI
{
    public class GroupContentsListView : ListView
    {
        public GroupContentsListView() : base(CachingStrategyPerPlatform()) { }

        public static ListViewCachingStrategy CachingStrategyPerPlatform()
        {
            return (DeviceInfo.Platform == DevicePlatform.iOS) ?
                ListViewCachingStrategy.RetainElement : ListViewCachingStrategy.RecycleElement;
        }
    }
}

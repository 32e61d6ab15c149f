/*
 * Static access to the app's service container; assign Services before calling Get, which throws
 * for unregistered types.
 */
#nullable disable warnings

using Microsoft.Extensions.DependencyInjection;

namespace NorvaTec.Classes.Utils
{
    public static class ServiceHelper
    {
        public static IServiceProvider Services { get; set; }

        public static T Get<T>() where T : class
        {
            return Services.GetRequiredService<T>();
        }
    }
}

/*
 * Looks up the loaded external application of type T from a UIApplication, turning every lookup
 * failure into one InvalidOperationException.
 */
using System.Linq;
using Autodesk.Revit.UI;
using Dratezo.Shared.Properties;

namespace Dratezo.Shared
{
    public static class UIApplicationExtensions
    {
        public static T GetExternalApplication<T>(this UIApplication application)
            where T : RevitApplicationBase
        {
            if(application == null)
            {
                throw new System.ArgumentNullException("application");
            }

            try
            {
                // Single fails both when no loaded application is a T and when several are; each
                // such failure ends in the resource message below.
                return application.LoadedApplications.Cast<IExternalApplication>().OfType<T>().Single();
            }
            catch (System.ArgumentNullException)
            {
            }
            catch (System.InvalidOperationException)
            {
            }
            catch(System.InvalidCastException)
            {
            }

            throw new System.InvalidOperationException(Resources.RevitApplicationObjectNotFound);
        }
    }
}

using System;
using System.Collections.Specialized;
using System.Configuration;
using Selbetra.Webterminal.Updateservice.Manager;

namespace Selbetra.Webterminal.Updateservice
{
    /// <summary>
    /// Startprogramm des Updatedienstes: prüft mit den Einstellungen der App.config auf ein
    /// Update und spielt es ggf. ein.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            WebterminalUpdateManager manager = CreateManager();
            bool updateAvailable = manager.CheckForUpdate();
            Console.WriteLine("CheckForUpdate: " + updateAvailable);
            if (!updateAvailable) return 0;

            bool updated = manager.Update();
            Console.WriteLine("Update: " + updated);
            return updated ? 0 : 1;
        }

        /// <summary>
        /// Erstellt den WebterminalUpdateManager aus den appSettings. Unter Mono wird die Domäne
        /// vorher als ASP.NET-Anwendung ausgewiesen, sonst öffnet UpdateWebappConfig nicht die
        /// Web.config der neuen Seite.
        /// </summary>
        public static WebterminalUpdateManager CreateManager()
        {
            if (Type.GetType("Mono.Runtime") != null)
            {
                AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
                AppDomain.CurrentDomain.SetData(".appVPath", "/");
                AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            }

            NameValueCollection settings = ConfigurationManager.AppSettings;
            return new WebterminalUpdateManager(settings["databaseserver"], settings["databasename"], settings["databaseuser"], settings["databasepassword"],
                                                settings["selbetramandantennummer"], settings["selbetrausername"], settings["selbetrapassword"], settings["selbetraclientpath"],
                                                settings["internekundenid"], settings["websiteport"], settings["version"], settings["fileserverpath"], settings["fileserverfilepath"],
                                                settings["mdeconnectionstring"], settings["fileLocationTranslation"], settings["fileLocationClientUDF"],
                                                settings["webdavusername"], settings["webdavpassword"]);
        }
    }
}

using System;
using System.Linq;
using Microsoft.Web.Administration;
using System.IO;

namespace Selbetra.Webterminal.Updateservice.Manager
{
    /// <summary>
    /// Diese Klasse ist für das Starten und Stoppen der Web-Dienst-Anwendung
    /// verantwortlich.
    /// </summary>
    public static class IISManager
    {
        /// <summary>
        /// Stoppt die Ausführung der Selbetra.WebterminalV2-Webseite
        /// </summary>
        public static void StopSelbetraWebterminalIis()
        {
            StartStopSelbetraWebterminalIis(true);
        }

        /// <summary>
        /// Startet die Ausführung der Selbetra.WebterminalV2-Webseite
        /// </summary>
        public static void StartSelbetraWebterminalIis()
        {
            StartStopSelbetraWebterminalIis(false);
        }

        /// <summary>
        /// Ändert den PhysicalPath einer IIS-Webanwendung und startet sie ggf. neu
        /// </summary>
        /// <param name="xMandantennummer">Mandantennummer der Anwendung</param>
        /// <param name="xNewPath">Neuer PhysicalPath</param>
        /// <param name="xWebsiteport">Port auf dem die Webanwendung laufen soll</param>
        public static void ChangePhysicalPath(string xMandantennummer, string xNewPath, string xWebsiteport)
        {
            int port;
            // A non-numeric port falls back to 8081, but the site and pool names still use the raw
            // text. For example, "abc" binds port 8081 under the name
            // "Selbetra.WebterminalV2_12_abc".
            if (!Int32.TryParse(xWebsiteport, out port))
            {
                port = 8081;
            }


            // ServerManager changes stay in memory until CommitChanges; leaving the using block
            // without committing discards them.
            using (ServerManager serverManager = new ServerManager())
            {
                //-- Prüfung, ob WebsiteMandantennummerVX schon existiert

                Site webSite = serverManager.Sites.FirstOrDefault(s => s.Name == ("Selbetra.WebterminalV2_" + xMandantennummer + "_" + xWebsiteport));

                // The site is found by exact name, made from the tenant number and the port text,
                // e.g. "12" and "8082" give "Selbetra.WebterminalV2_12_8082". If the site already
                // exists, only the physical paths of applications 0 and 1 are repointed. Pool
                // settings and the port binding stay as they are, and a site with fewer than two
                // applications throws there.
                if (webSite == null)
                {
                    //-- Hinzufügen der Site im IIS

                    //A - Website hinzufügen
                    webSite = serverManager.Sites.Add("Selbetra.WebterminalV2_" + xMandantennummer + "_" + xWebsiteport, xNewPath, port);

                    //B - AppPool hinzufügen
                    serverManager.ApplicationPools.Add("Selbetra.WebterminalV2Pool_" + xMandantennummer + "_" + xWebsiteport);

                    //C - Direktverweis hinzufügen
                    webSite.Applications[0].ApplicationPoolName = "Selbetra.WebterminalV2Pool_" + xMandantennummer + "_" + xWebsiteport;
                    // The root application is index 0 and "/api" becomes index 1. The
                    // existing-site branch relies on this order.
                    webSite.Applications.Add("/api", Path.Combine(xNewPath, "api"));
                    webSite.Applications[1].ApplicationPoolName = "Selbetra.WebterminalV2Pool_" + xMandantennummer + "_" + xWebsiteport;

                    // The pool was added earlier in the same uncommitted change set, so the
                    // indexer already finds it.
                    ApplicationPool pool = serverManager.ApplicationPools["Selbetra.WebterminalV2Pool_" + xMandantennummer + "_" + xWebsiteport];
                    //D - AppPool-Direktverweisoptionen setzen
                    pool.StartMode = StartMode.AlwaysRunning;
                    pool.ManagedPipelineMode = ManagedPipelineMode.Integrated;
                    pool.Enable32BitAppOnWin64 = true;
                    // A zero idle timeout means the worker process is never shut down for being
                    // idle.
                    pool.ProcessModel.IdleTimeout = TimeSpan.Zero; //never

                    //E - Änderungen speichern 
                    serverManager.CommitChanges();
                }
                else
                {
                    //-- Nur PhysicalPath von Direktverweisen der IIS-Site aktualisieren

                    //A - Mainpath
                    webSite.Applications[0].VirtualDirectories[0].PhysicalPath = xNewPath;

                    //B - Subpath
                    webSite.Applications[1].VirtualDirectories[0].PhysicalPath = Path.Combine(xNewPath, "api");

                    //C - Änderungen speichern 
                    serverManager.CommitChanges();
                }
            }
        }

        /// <summary>
        /// Startet oder Stoppt die Ausführung der Selbetra.WebterminalV2-Webseite
        /// </summary>
        /// <param name="stop">true = stoppen, false = starten</param>
        private static void StartStopSelbetraWebterminalIis(bool stop)
        {
            // Errors are only logged and not rethrown, so callers cannot tell whether the start or
            // stop succeeded.
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    // Acts only on the fixed site name, not on the per-tenant sites created by
                    // ChangePhysicalPath.
                    Site webSite = serverManager.Sites.FirstOrDefault(s => s.Name == "Selbetra.WebterminalV2");

                    if (webSite == null)
                    {
                        LogManager.ErrorLogging("Seite Selbetra.WebterminalV2 wurde nicht gefunden!");
                        return;
                    }

                    if (stop)
                    {
                        LogManager.Logging(@"Seite Selbetra.WebterminalV2 wird gestoppt");
                        webSite.Stop();
                        LogManager.Logging(@"Seite Selbetra.WebterminalV2 wurde gestoppt");
                    }
                    else
                    {
                        LogManager.Logging(@"Seite Selbetra.WebterminalV2 wird gestartet");
                        webSite.Start();
                        LogManager.Logging(@"Seite Selbetra.WebterminalV2 wurde gestartet");
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.ErrorLogging(ex.ToString());
            }
        }
    }
}

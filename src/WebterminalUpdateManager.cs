/*
 * Checks an update server for a newer web terminal build and installs it into IIS. CheckForUpdate
 * asks the update service for the customer's major.minor release line. It then fetches the
 * channel's remote version info and compares it with the version JSON of the newest matching
 * installed site folder. It stores the release line and remote version in properties that Update
 * reads, so it must run first. Update downloads and signature-checks a self-extracting archive,
 * extracts and renames it, copies hook controllers and the newest UDF library, rewrites
 * Web.config, repoints the IIS site, prunes old builds and folders, and reinstalls the file
 * server.
 */
using Selbetra.Webterminal.Updateservice.Manager.BO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Configuration;

namespace Selbetra.Webterminal.Updateservice.Manager
{
    public class WebterminalUpdateManager
    {
        #region Members

        /// <summary>
        /// Downloaded archives are cached here, under the application's base directory, and pruned
        /// by CleanBuildFolder.
        /// </summary>
        readonly string _buildsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Builds");
        /// <summary>
        /// Source of the hook controller files that Update copies recursively into each new site's
        /// api/HookControllers folder.
        /// </summary>
        readonly string _hookControllersPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HookControllers");

        /// <summary>
        /// Major.minor release line such as "5.2", set by CheckForUpdate and used as a path segment
        /// in the version and download URLs.
        /// </summary>
        private string CustomerCurrentSelbetraVersion { get; set; }
        /// <summary>
        /// Set by CheckForUpdate; Update, DownloadUpdatefile and UpdateWebappConfig dereference it
        /// to name the archive and the site folder, so it must be set before they run.
        /// </summary>
        private Versioninfo RemoteWebterminalVersion { get; set; }
        private string _Databaseserver { get; set; }
        private string _Databasename { get; set; }
        private string _Databaseuser { get; set; }
        private string _Databasepassword { get; set; }
        private string _Selbetrausername { get; set; }
        private string _Selbetrapassword { get; set; }
        private string _Selbetraclientpath { get; set; }
        private string _Fileserverpath { get; set; }
        private string _Fileserverfilepath { get; set; }
        private string _Mdeconnectionstring { get; set; }
        private string _InterneKundenId { get; set; }
        private string _Websiteport { get; set; }
        private string _Selbetramandantennummer { get; set; }
        /// <summary>
        /// Release channel: empty or "Stable" reads from the release-line folder itself, while
        /// "Beta" and "Alpha" add a subfolder. GetCurrentSelbetraVersioninfoJsonFileName replaces
        /// an empty value with "Stable" and also uses the value as the key into the service's
        /// Software object.
        /// </summary>
        private string _Version { get; set; }
        private string _FileLocationTranslation { get; set; }
        private string _FileLocationClientUDF { get; set; }
        private string _Webdavusername { get; set; }
        private string _Webdavpassword { get; set; }
        /// <summary>
        /// Prefix of every archive and site folder name. For example, version 2.3.1, client number
        /// 100 and port 8080 give an extracted folder ending "_2.3.1", which Update renames to one
        /// ending "_100_2.3.1_8080".
        /// </summary>
        private const string SelbetraWebsitename = "Selbetra.WebterminalV2";
        /// <summary>
        /// Name of the version JSON, looked up both on the server and inside an installed site
        /// folder.
        /// </summary>
        private const string SelbetraWebterminalVersioninfoJsonFilename = "Selbetra.Webterminal.Versioninfo.json";
        /// <summary>
        /// Read from appSettings on every access, falling back to a built-in default when the
        /// "appsurl" key is missing.
        /// </summary>
        private static string AppsUrl => ConfigurationManager.AppSettings["appsurl"] ?? "https://apps.vendor.example";
        /// <summary>
        /// Same lookup, for the update service that reports the customer's release line.
        /// </summary>
        private static string UpdatesUrl => ConfigurationManager.AppSettings["updatesurl"] ?? "https://updates.vendor.example";

        #endregion
        #region Constructor
        /// <summary>
        /// Only stores the values; none are checked here. Fourteen of them are later written into
        /// the new site's Web.config by UpdateWebappConfig, while client number, port and channel
        /// shape folder names and URLs.
        /// </summary>
        public WebterminalUpdateManager(string xDatabaseserver, string xDatabasename, string xDatabaseuser, string xDatabasepassword, string xSelbetramandantennummer, string xSelbetrausername, string xSelbetrapassword, string xSelbetraclientpath, string xInterneKundenId, string xWebsiteport, string xVersion, string xFileserverpath, string xFileserverfilepath, string xMdeconnectionstring, string xFileLocationTranslation, string xFileLocationClientUDF, string xWebdavUsername, string xWebdavPassword)
        {
            _Databaseserver = xDatabaseserver;
            _Databasename = xDatabasename;
            _Databaseuser = xDatabaseuser;
            _Databasepassword = xDatabasepassword;
            _Selbetramandantennummer = xSelbetramandantennummer;
            _Selbetrausername = xSelbetrausername;
            _Selbetrapassword = xSelbetrapassword;
            _Selbetraclientpath = xSelbetraclientpath;
            _InterneKundenId = xInterneKundenId;
            _Websiteport = xWebsiteport;
            _Fileserverpath = xFileserverpath;
            _Fileserverfilepath = xFileserverfilepath;
            _Mdeconnectionstring = xMdeconnectionstring;
            _Version = xVersion;
            _FileLocationTranslation = xFileLocationTranslation;
            _FileLocationClientUDF = xFileLocationClientUDF;
            _Webdavusername = xWebdavUsername;
            _Webdavpassword = xWebdavPassword;
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Decides whether an update is due. It returns false if the release line or the remote
        /// info can't be fetched, and true if no installed version is found. Otherwise it returns
        /// whether the remote version is strictly higher. Any exception is logged and yields false.
        /// </summary>
        public bool CheckForUpdate()
        {
            try
            {
                //Versionsinformationen des Kunden ermittel
                CustomerCurrentSelbetraVersion = GetCurrentSelbetraVersioninfoJsonFileName();
                LogManager.Logging("CustomerCurrentSelbetraVersion: " + CustomerCurrentSelbetraVersion);
                if (string.IsNullOrEmpty(CustomerCurrentSelbetraVersion)) return false;

                //Entfernte Versionsinformationen ermitteln
                Versioninfo xRemoteWebterminalVersion = GetRemoteVersionInfo(CustomerCurrentSelbetraVersion);
                if (xRemoteWebterminalVersion == null) return false;

                LogManager.Logging("RemoteWebterminalVersion: " + xRemoteWebterminalVersion.Version);
                // Stored before the local check so Update can use it even when nothing is
                // installed yet.
                RemoteWebterminalVersion = xRemoteWebterminalVersion;

                //Versionsinformationen die lokal Installiert sind ermitteln
                Versioninfo xCurrentInstalledWebterminalVersionInfo = GetCurrentInstalledWebterminalVersionInfo();
                // No matching site folder, or no version in its JSON, is treated as a first
                // install, so an update is wanted.
                if (xCurrentInstalledWebterminalVersionInfo == null || xCurrentInstalledWebterminalVersionInfo.Version == null) return true;

                // System.Version compares component by component, so a remote 2.3.10 against an
                // installed 2.3.9 yields true, where a text comparison would not.
                LogManager.Logging("CurrentInstalledWebterminalVersionInfo: " + xCurrentInstalledWebterminalVersionInfo.Version);

                //Wenn version höher = Update
                return RemoteWebterminalVersion.Version > xCurrentInstalledWebterminalVersionInfo.Version;
            }
            catch (Exception ex)
            {
                LogManager.ErrorLogging(ex.ToString());
            }
            return false;
        }
        /// <summary>
        /// Copies every file of a directory, overwriting existing ones, and recurses into
        /// subdirectories only when copySubDirs is true. A missing source directory copies nothing
        /// and raises no error.
        /// </summary>
        static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs = false)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                return;
            }

            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.       
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                file.CopyTo(Path.Combine(destDirName, file.Name), true);
            }

            // If copying subdirectories, copy them and their contents to new location.       
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string tempPath = Path.Combine(destDirName, subdir.Name);
                    // The recursion always passes true, so the whole tree below is copied once the
                    // top call asks for it.
                    DirectoryCopy(subdir.FullName, tempPath, true);
                }
            }
        }
        /// <summary>
        /// Needs CheckForUpdate to have set the remote version and release line first. The site is
        /// repointed only after extraction and Web.config succeed, because failures there return
        /// false while IIS still uses the old folder. Exceptions from the IIS switch and the
        /// cleanups are not caught here.
        /// </summary>
        public bool Update()
        {
            string newexepath = DownloadUpdatefile();
            // Null means the download or the signature check failed; nothing has been extracted
            // yet.
            if (string.IsNullOrEmpty(newexepath)) return false;
            FileInfo fn = new FileInfo(newexepath);

            LogManager.Logging("Beginne SFX-Extrahierung");
            try
            {
                if (!fn.Exists)
                {
                    LogManager.ErrorLogging("Datei " + fn.Name + " existiert nicht!");
                    return false;
                }

                ProcessStartInfo processInfo = new ProcessStartInfo();
                processInfo.CreateNoWindow = true;
                processInfo.UseShellExecute = false;
                processInfo.FileName = newexepath;
                processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // 7-Zip-style switches: -y answers all prompts, -aoa overwrites existing files, -o
                // sets the output folder from the "iiswebpath" setting, and -p gives the archive
                // password.
                processInfo.Arguments = "-y -aoa -o" + ConfigurationManager.AppSettings["iiswebpath"] + " -p<ARCHIVE_PASSWORD>";
                // Waits for extraction to finish, since the next step moves the folder it creates.
                Process.Start(processInfo)?.WaitForExit();


                #region --- Rename Extrahierten Ordner ---
                // Adding client number and port lets GetCurrentInstalledWebterminalVersionInfo and
                // CleanIisFolder tell this client's folders apart from others in iiswebpath.
                // Directory.Move throws if the target already exists, and the catch below turns
                // that into false.
                Directory.Move(Path.Combine(ConfigurationManager.AppSettings["iiswebpath"], $"{SelbetraWebsitename}_{RemoteWebterminalVersion.Version}"),
                               Path.Combine(ConfigurationManager.AppSettings["iiswebpath"], $"{SelbetraWebsitename}_{_Selbetramandantennummer}_{RemoteWebterminalVersion.Version}_{_Websiteport}"));
                #endregion
                LogManager.Logging("SFX-Extrahierung erfolgreich beendet");

                LogManager.Logging("Start Kopiervorgang HooksControllers");
                // Runs after the rename, so the target path uses the final folder name.
                DirectoryCopy(_hookControllersPath, Path.Combine(ConfigurationManager.AppSettings["iiswebpath"], $"{SelbetraWebsitename}_{_Selbetramandantennummer}_{RemoteWebterminalVersion.Version}_{_Websiteport}", "api", "HookControllers"), true);
                LogManager.Logging("Kopiervorgang HooksControllers beendet");

                //#### FILELOCATION UDF
                if (!string.IsNullOrEmpty(_FileLocationClientUDF))
                {
                    LogManager.Logging("Ermittlung neuste UDF aus " + _FileLocationClientUDF);
                }

                // Needs a configured, existing UDF folder with at least one subdirectory;
                // otherwise no library is copied and the update continues.
                if (!string.IsNullOrEmpty(_FileLocationClientUDF) && Directory.Exists(_FileLocationClientUDF) && Directory.GetDirectories(_FileLocationClientUDF).Any())
                {
                    // Picks the subdirectory written to most recently; of folders changed
                    // yesterday and today, today's wins.
                    DirectoryInfo neusterOrdnerUDF = new DirectoryInfo(_FileLocationClientUDF).GetDirectories().OrderByDescending(xF => xF.LastWriteTimeUtc).First();
                    LogManager.Logging("Neuster Ordner: " + neusterOrdnerUDF.FullName);
                    // A newest folder without the library file is skipped without error; older
                    // folders are not searched.
                    if (File.Exists(Path.Combine(neusterOrdnerUDF.FullName, "BRIRITOR.Selbetra.UDF.dll")))
                    {
                        string UDFDestinationpath = Path.Combine(ConfigurationManager.AppSettings["iiswebpath"], $"{SelbetraWebsitename}_{_Selbetramandantennummer}_{RemoteWebterminalVersion.Version}_{_Websiteport}", "api", "bin");
                        LogManager.Logging("Kopiere BRIRITOR.Selbetra.UDF.DLL von  " + neusterOrdnerUDF.FullName + " nach " + UDFDestinationpath);
                        // Overwrites any library of that name that came with the build in the
                        // site's api/bin.
                        File.Copy(Path.Combine(neusterOrdnerUDF.FullName, "BRIRITOR.Selbetra.UDF.dll"), Path.Combine(UDFDestinationpath, "BRIRITOR.Selbetra.UDF.dll"), true);
                        LogManager.Logging("Kopiervorgang UDF beendet");
                    }
                }
                else
                {
                    LogManager.Logging("Keine UDF gefunden");
                }

            }
            catch (Exception ex)
            {
                // Any failure up to here, including the folder move, leaves IIS on the old folder
                // and returns false.
                LogManager.ErrorLogging(ex.ToString());
                return false;
            }

            try
            {
                #region --- Web.config-Einträge setzen ---
                LogManager.Logging("Web.config-Einstellungen werden gesetzt");
                // Runs in its own try, so a missing appSettings key or an unwritable Web.config
                // stops the update before IIS is switched.
                UpdateWebappConfig();
                LogManager.Logging("Web.config-Einstellungen wurden gesetzt");
                #endregion
            }
            catch (Exception ex)
            {
                LogManager.ErrorLogging(ex.ToString());
                return false;
            }

            #region --- Change IIS Website Folder Location ---
            LogManager.Logging($"IIS-Website Pfad wird auf {SelbetraWebsitename}_{RemoteWebterminalVersion.Version} geändert");
            // From here on the site serves the new folder; later failures do not switch it back.
            IISManager.ChangePhysicalPath(_Selbetramandantennummer, Path.Combine(ConfigurationManager.AppSettings["iiswebpath"], $"{SelbetraWebsitename}_{_Selbetramandantennummer}_{RemoteWebterminalVersion.Version}_{_Websiteport}"), _Websiteport);
            LogManager.Logging($"IIS-Website Pfad wurde auf {SelbetraWebsitename}_{_Selbetramandantennummer}_{RemoteWebterminalVersion.Version}_{_Websiteport} geändert");
            #endregion
            #region --- Cleanup Build-Folder ---
            LogManager.Logging("Start CleanupBuildFolder");
            CleanBuildFolder();
            LogManager.Logging("Finish CleanupBuildFolder");
            #endregion
            #region --- Cleanup IIS-Folder ---
            LogManager.Logging("Start CleanupIisFolder");
            CleanIisFolder();
            CleanBuildFolder();
            LogManager.Logging("Finish CleanupIisFolder");
            #endregion
            #region --- Fileserver reinstall ---
            // Its failures are only logged, so Update still returns true.
            InstallAndRunFileserver();
            #endregion
            return true;
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Starts fileserver.exe from the application directory twice, first with "install" and
        /// then with "start". Neither run is waited for, and a failure to start either is only
        /// logged.
        /// </summary>
        static void InstallAndRunFileserver()
        {
            LogManager.Logging("Install Fileserver");
            try
            {
                Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fileserver.exe"), "install");
            }
            catch (Exception ex)
            {
                LogManager.Logging(ex.ToString());
            }
            LogManager.Logging("Run Fileserver");
            try
            {
                Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fileserver.exe"), "start");
            }
            catch (Exception ex)
            {
                LogManager.Logging(ex.ToString());
            }
        }

        /// <summary>
        /// Skip(6) counts all files in Builds, newest by creation time first, and only then keeps
        /// .exe files. With eight files, the two oldest are deleted only if they are .exe. The
        /// extension's case is ignored.
        /// </summary>
        private void CleanBuildFolder()
        {
            new DirectoryInfo(_buildsPath)
                .EnumerateFiles()
                .OrderByDescending(f => f.CreationTime)
                .Skip(6)
                .ToList()
                .FindAll(xF => xF.Extension.ToUpper() == ".EXE")
                .ForEach(f =>
                {
                    f.Delete();
                });
        }

        /// <summary>
        /// Returns the path of a signature-checked archive in Builds, or null. A file already
        /// present under the version's name is returned without downloading or checking it again.
        /// </summary>
        private string DownloadUpdatefile()
        {
            if (!Directory.Exists(_buildsPath)) Directory.CreateDirectory(_buildsPath);
            // Version 2.3.1 gives a file name ending "_2.3.1.exe"; the same name ends the download
            // URL.
            string newexepath = Path.Combine(_buildsPath, $"{SelbetraWebsitename}_{RemoteWebterminalVersion.Version}.exe");

            if (File.Exists(newexepath))
            {
                LogManager.Logging($"{newexepath} bereits geladen");
                return newexepath;
            }

            try
            {
                LogManager.Logging($"Start Download {RemoteWebterminalVersion.Version}.exe");
                using (System.Net.WebClient webClient = new System.Net.WebClient())
                {
                    #region --- Versionscheck ---
                    // The Stable branch and the switch are separate, so for "Stable" or empty the
                    // switch matches nothing, and any other channel name downloads nothing.
                    if (string.IsNullOrEmpty(_Version) || _Version == "Stable")
                    {
                        // The URL is built from the apps base, the release line from
                        // CheckForUpdate, an optional channel folder and the archive name.
                        webClient.DownloadFile(new Uri($"{AppsUrl}/webterminalv2/{CustomerCurrentSelbetraVersion}/{SelbetraWebsitename}_{RemoteWebterminalVersion.Version}.exe"), newexepath);
                    }
                    switch (_Version)
                    {
                        case "Beta":
                            webClient.DownloadFile(new Uri($"{AppsUrl}/webterminalv2/{CustomerCurrentSelbetraVersion}/Beta/{SelbetraWebsitename}_{RemoteWebterminalVersion.Version}.exe"), newexepath);
                            break;
                        case "Alpha":
                            webClient.DownloadFile(new Uri($"{AppsUrl}/webterminalv2/{CustomerCurrentSelbetraVersion}/Alpha/{SelbetraWebsitename}_{RemoteWebterminalVersion.Version}.exe"), newexepath);
                            break;
                    }
                    #endregion
                    LogManager.Logging("Download beendet");
                    LogManager.Logging("Zertifikat wird validiert");
                    // An untrusted file is deleted so the cached-file shortcut above can't return
                    // it on a later run.
                    if (!AuthenticodeTools.IsTrusted(newexepath))
                    {
                        LogManager.Logging("Zertifikat von " + newexepath + " ist ungültig! Datei wird gelöscht, Vorgang abgebrochen!");
                        File.Delete(newexepath);
                        return null;
                    }
                    LogManager.Logging("Zertifikat ist valide");
                }
            }
            catch (Exception ex)
            {
                LogManager.Logging(ex.ToString());
                try
                {
                    // Removes a partial or failed download for the same reason; a failing delete
                    // is logged and null is still returned.
                    if (File.Exists(newexepath)) File.Delete(newexepath);
                }
                catch (Exception deleteEx)
                {
                    LogManager.Logging(deleteEx.ToString());
                }
                return null;
            }

            return newexepath;
        }

        private void CleanIisFolder()
        {
            // Only an explicit "false" in "cleaniisfolder" disables cleanup; a missing or
            // unparseable value lets it run.
            if (bool.TryParse(ConfigurationManager.AppSettings["cleaniisfolder"], out bool deleteold) && !deleteold) return;
            // Keeps the six newest site folders of this client number and port; other sites'
            // folders stay.
            List<DirectoryInfo> xDirectoryInfoList = new DirectoryInfo(ConfigurationManager.AppSettings["iiswebpath"])
                                                     .EnumerateDirectories()
                                                     .Where(xF => xF.Name.StartsWith($"{SelbetraWebsitename}_{_Selbetramandantennummer}_") && xF.Name.EndsWith($"_{_Websiteport}"))
                                                     .OrderByDescending(f => f.CreationTime)
                                                     .Skip(6)
                                                     .ToList();
            xDirectoryInfoList
                              .ForEach(f =>
                              {
                                  // Deletes each older folder together with all its contents.
                                  f.Delete(true);
                              });
        }

        /// <summary>
        /// Takes the most recently created folder in iiswebpath whose name contains the prefix and
        /// "_&lt;client number&gt;_" and ends with "_&lt;port&gt;", then reads its version JSON. No
        /// matching folder, or no JSON file, gives null.
        /// </summary>
        private Versioninfo GetCurrentInstalledWebterminalVersionInfo()
        {
            List<DirectoryInfo> xDirectoryInfoList = new DirectoryInfo(ConfigurationManager.AppSettings["iiswebpath"])
                                                     .EnumerateDirectories()
                                                     .OrderByDescending(f => f.CreationTime)
                                                     .ToList()
                                                     .FindAll(xF => xF.Name.Contains(SelbetraWebsitename) && xF.Name.Contains($"_{_Selbetramandantennummer}_") && xF.Name.EndsWith($"_{_Websiteport}"));
            if (xDirectoryInfoList.Count <= 0) return null;

            DirectoryInfo xDirectoryInfo = xDirectoryInfoList.ElementAt(0);
            if (!File.Exists(Path.Combine(xDirectoryInfo.FullName, SelbetraWebterminalVersioninfoJsonFilename))) return null;

            using (StreamReader file = File.OpenText(Path.Combine(xDirectoryInfo.FullName, SelbetraWebterminalVersioninfoJsonFilename)))
            {
                JsonSerializer serializer = new JsonSerializer();
                // A JSON without a version still returns an object, which CheckForUpdate treats as
                // nothing installed.
                return (Versioninfo)serializer.Deserialize(file, typeof(Versioninfo));
            }
        }

        /// <summary>
        /// Downloads the channel's version JSON from the given release-line folder and deserializes
        /// it. Any network or JSON error is logged and gives null.
        /// </summary>
        private Versioninfo GetRemoteVersionInfo(string xVersionFolder)
        {
            try
            {
                using (System.Net.WebClient webClient = new System.Net.WebClient())
                {
                    string json = string.Empty;
                    #region --- Versionscheck ---
                    // Empty or "Stable" reads from the folder itself, and the switch adds a Beta
                    // or Alpha subfolder. An unknown channel requests nothing and leaves json
                    // empty.
                    if (string.IsNullOrEmpty(_Version) || _Version == "Stable")
                    {
                        LogManager.Logging("Get RemoveVersionInfo from " + AppsUrl + "/webterminal/v2/" + xVersionFolder + "/" + SelbetraWebterminalVersioninfoJsonFilename);
                        json = webClient.DownloadString(AppsUrl + "/webterminal/v2/" + xVersionFolder + "/" + SelbetraWebterminalVersioninfoJsonFilename);
                    }
                    switch (_Version)
                    {
                        case "Beta":
                            LogManager.Logging("Get RemoveVersionInfo from " + AppsUrl + "/webterminal/v2/" + xVersionFolder + "/" + SelbetraWebterminalVersioninfoJsonFilename);
                            json = webClient.DownloadString(AppsUrl + "/webterminal/v2/" + xVersionFolder + "/Beta/" + SelbetraWebterminalVersioninfoJsonFilename);
                            break;
                        case "Alpha":
                            LogManager.Logging("Get RemoveVersionInfo from " + AppsUrl + "/webterminal/v2/" + xVersionFolder + "/" + SelbetraWebterminalVersioninfoJsonFilename);
                            json = webClient.DownloadString(AppsUrl + "/webterminal/v2/" + xVersionFolder + "/Alpha/" + SelbetraWebterminalVersioninfoJsonFilename);
                            break;
                    }
                    #endregion

                    return JsonConvert.DeserializeObject<Versioninfo>(json);
                }
            }
            catch (Exception ex)
            {
                LogManager.ErrorLogging(ex.ToString());
            }
            return null;
        }

        public string GetCurrentSelbetraVersioninfoJsonFileName()
        {
            // Set here so the later calls made by CheckForUpdate see "Stable" and this method uses
            // it as the JSON key.
            if (string.IsNullOrEmpty(_Version)) _Version = "Stable";

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new[]{
                                      new KeyValuePair<string, string>("id", _InterneKundenId)
                                    };

                    //Header hinzufügen
                    client.DefaultRequestHeaders.Add("Authorization", "Basic <BASIC_AUTH_CREDENTIALS>");

                    FormUrlEncodedContent content = new FormUrlEncodedContent(values);

                    // Blocks on .Result until the response arrives; the body is parsed whatever
                    // the status code.
                    var result = client.PostAsync(UpdatesUrl + "/getVersion.php", content).Result;

                    string resultContent = result.Content.ReadAsStringAsync().Result;


                    // A JSON value that is not an object, such as an array, gives null through the
                    // as cast; invalid JSON throws and ends in the catch.
                    JObject xResultContent = JsonConvert.DeserializeObject(resultContent) as JObject;
                    if (xResultContent == null) return null;
                    // A missing Software or channel key makes the indexer return null and ToString
                    // throw, which the catch turns into null.
                    if (!Version.TryParse(xResultContent["Software"][_Version].ToString(), out Version xVersion)) return null;

                    return $"{xVersion.Major}.{xVersion.Minor}";
                }
            }
            catch (Exception ex)
            {
                LogManager.ErrorLogging(ex.ToString());
            }

            return null;
        }

        /// <summary>
        /// Opens the new site's api/Web.config by mapping its folder as virtual root "/",
        /// overwrites fourteen appSettings values with the constructor's values and saves. Each key
        /// must already exist: a missing one makes the indexer return null and throw, which Update
        /// catches.
        /// </summary>
        private void UpdateWebappConfig()
        {

            FileInfo webConfigFileInfo = new FileInfo(Path.Combine(ConfigurationManager.AppSettings["iiswebpath"], $"{SelbetraWebsitename}_{_Selbetramandantennummer}_{RemoteWebterminalVersion.Version}_{_Websiteport}", "api", "Web.config"));
            VirtualDirectoryMapping map = new VirtualDirectoryMapping(webConfigFileInfo.DirectoryName, true, webConfigFileInfo.Name);
            WebConfigurationFileMap fileMap = new WebConfigurationFileMap();
            fileMap.VirtualDirectories.Add("/", map);
            Configuration config = WebConfigurationManager.OpenMappedWebConfiguration(fileMap, "/", "Selbetra.Webterminal");

            config.AppSettings.Settings["databaseserver"].Value = _Databaseserver;
            config.AppSettings.Settings["databasename"].Value = _Databasename;
            config.AppSettings.Settings["databaseuser"].Value = _Databaseuser;
            config.AppSettings.Settings["databasepassword"].Value = _Databasepassword;
            config.AppSettings.Settings["selbetramandantennummer"].Value = _Selbetramandantennummer;
            config.AppSettings.Settings["selbetrausername"].Value = _Selbetrausername;
            config.AppSettings.Settings["selbetrapassword"].Value = _Selbetrapassword;
            config.AppSettings.Settings["selbetraclientpath"].Value = _Selbetraclientpath;
            config.AppSettings.Settings["fileserverpath"].Value = _Fileserverpath;
            config.AppSettings.Settings["fileserverfilepath"].Value = _Fileserverfilepath;
            config.AppSettings.Settings["mdeconnectionstring"].Value = _Mdeconnectionstring;
            config.AppSettings.Settings["fileLocationTranslation"].Value = _FileLocationTranslation;
            config.AppSettings.Settings["webdavusername"].Value = _Webdavusername;
            config.AppSettings.Settings["webdavpassword"].Value = _Webdavpassword;
            config.Save();
        }

        #endregion
    }
}

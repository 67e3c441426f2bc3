/*
 * Finds supported host applications on the machine, reads a plugins.json manifest next to the
 * executable, and installs, upgrades, lists or removes each host's plugin artifacts, writing JSON
 * results to the console for the bulk commands. One lazily created instance keeps the host groups
 * built by Refresh and a map of running host processes. Install and uninstall calls check the
 * running state, copy and delete files through a separate installer process, and route UPIA panel
 * bundles through the AdobeUPIA helper. Host locations come from registry, program-files or
 * start-menu hints. Installed state comes from artifacts on disk and their embedded version
 * strings. The bulk commands wrap per-host calls in a batch list refresh and end with one panel
 * reconcile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Suitcase.DataObjects;
using Win32;
using Fluid.Plugin;
using System.Security.Principal;
using System.Linq;


namespace Suitcase
{
	/// <summary>
	/// Process-wide singleton. Every public method works on the host data loaded by the most recent
	/// Refresh, so that data must be loaded before any install, uninstall or list call.
	/// </summary>
	public sealed class PluginInstallManager
	{
		/// <summary>
		/// Chooses which copy of an artifact GetPluginVersionHelper reads: the installed copy under
		/// the host, or the packaged copy shipped beside this executable.
		/// </summary>
		private enum PluginLocation
		{
			ArtifactDestination,
			ArtifactSource
		}

		/// <summary>
		/// Subfolder next to the executable that holds the packaged artifacts;
		/// GetArtifactSourcePath resolves every source path under it.
		/// </summary>
		private const string kPluginsFolder = "Plug-ins";

		/// <summary>
		/// Marked volatile so a thread that sees a non-null value in the first, unlocked check also
		/// sees a fully constructed instance.
		/// </summary>
		private static volatile PluginInstallManager _instance;
		private static object syncRoot = new object();

		/// <summary>
		/// Host groups from the manifest. Readers iterate a ToList copy from GetAllHostApps, so
		/// Refresh clearing this set does not disturb an enumeration already in progress.
		/// </summary>
		HashSet<HostAppGroup> pluginData = new HashSet<HostAppGroup>();
		/// <summary>
		/// Maps tracked host processes to their instances. The Exited handler removes entries on
		/// another thread, so every access takes a lock on this dictionary.
		/// </summary>
		Dictionary<Process, HostAppInstance> runningHostApps = new Dictionary<Process, HostAppInstance>();
		/// <summary>
		/// Helper process that carries out directory creation, file copies and deletes. Launch is
		/// called before each batch of those calls and ExitInstallerProcess shuts it down.
		/// </summary>
		PluginInstallerProcess installerProcess = new PluginInstallerProcess();

		/// <summary>
		/// Runs Refresh once, on the first access to Instance, so the singleton always starts with
		/// manifest data loaded.
		/// </summary>
		private PluginInstallManager()
		{
			Refresh();
		}

		#region Public Members

		/// <summary>
		/// Double-checked locking: the outer null check avoids taking the lock on every access, and
		/// the inner check stops two threads that both saw null from building two instances.
		/// </summary>
		public static PluginInstallManager Instance
		{
			get
			{
				if (_instance == null) {
					lock (syncRoot) {
						if (_instance == null)
							_instance = new PluginInstallManager();
					}
				}
				return _instance;
			}
		}

		/// <summary>
		/// Rebuilds all host data from plugins.json. For each group it resolves host paths first,
		/// then links each instance to its group, then computes installed state and versions,
		/// because those checks read PathToExe and HostAppGroup. Any exception is logged and leaves
		/// the set empty, so callers then see no hosts instead of a partly loaded list.
		/// </summary>
		public void Refresh()
		{
			pluginData.Clear();
			// Also drops the tracked processes, so running state is rebuilt only by the
			// RefreshRunningHostApps call below.
			runningHostApps.Clear();
			try
			{
				string json = File.ReadAllText(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "plugins.json"));
				// The manifest root is parsed as a JSON token and handed over as an array of its
				// children, one per host group.
				foreach (HostAppGroup group in HostAppGroup.FastDeserialize(JToken.Parse(json).ToArray()))
				{
					// Sets PathToExe on each instance found on disk. The checks below need it to
					// locate the plugin folder.
					SetHostAppInstallState(group);
					foreach (HostAppInstance instance in group.HostAppInstances)
					{
						instance.HostAppGroup = group;
						instance.IsPluginInstalled = GetIsPluginInstalled(instance);
						instance.InstalledPluginVersion = GetInstalledPluginVersion(instance);
						instance.LatestPluginVersion = GetPluginVersion(instance);
					}
					pluginData.Add(group);
				}

				RefreshRunningHostApps();

				ReportInstallStatusToUICore();
			}
			catch (Exception e)
			{
				Logger.Instance.WriteLine("Failed to load plugin data: " + e.ToString());
				pluginData.Clear();
			}
		}

		public List<HostAppGroup> GetAllHostApps()
		{
			return pluginData.ToList();
		}

		/// <summary>
		/// Copies the instances of the first group whose Type matches. An unknown type gives an
		/// empty list, not null.
		/// </summary>
		public IList<HostAppInstance> GetAllHostAppInstances(HostAppEnum type)
		{
			List<HostAppInstance> result = new List<HostAppInstance>();

			foreach (HostAppGroup hostAppGroup in GetAllHostApps()) {
				if (hostAppGroup.Type == type) {
					result.AddRange(hostAppGroup.HostAppInstances);
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Convenience overload that always asks for the panel reconcile at the end.
		/// </summary>
		public bool InstallPlugin(HostAppInstance hostAppInstance, bool sweepObsolete = true)
		{
			return InstallPlugin(hostAppInstance, sweepObsolete, true);
		}

		/// <summary>
		/// Installs one host's artifacts and returns true only when every native artifact was
		/// copied. UPIA panel failures are logged but do not change the result. An instance with no
		/// artifacts counts as done. If an older version is present, its native files are removed
		/// first (panels kept). If that removal does not happen, for example because the host is
		/// running, IsPluginInstalled stays true, nothing is copied and the method returns false.
		/// </summary>
		public bool InstallPlugin(HostAppInstance hostAppInstance, bool sweepObsolete, bool reconcileUPIAIfNeeded)
		{
			if (hostAppInstance.PluginArtifacts.Count == 0)
				return true;

			bool succeeded = false;

			// Updates IsRunning before the uninstall step, which skips running hosts.
			RefreshRunningHostApps();

			// Only need to install anything if a compatible host app was found.
			if (hostAppInstance.IsHostAppInstalled) {
				// If a different version of the plugin is already installed, uninstall it first.
				if (hostAppInstance.IsPluginInstalled && !IsLatestPluginInstalled(hostAppInstance)) {
					// skipUPIA is true, so only native files go; panels are upgraded in place
					// later by InstallUPIAArtifact.
					UninstallPlugin(hostAppInstance, true, sweepObsolete);
				}

				if (!hostAppInstance.IsPluginInstalled) {
					Logger.Instance.WriteLine("Installing plugin artifacts: {0}", hostAppInstance.DisplayName);
					// Launch must succeed before any copy or directory call. If it fails,
					// succeeded stays false and nothing is touched.
					if (installerProcess.Launch()) {
						// Native artifacts go under the host executable's directory plus the
						// group's plugin folder, created through the installer process if it is
						// missing.
						string hostPluginFolder = Path.Combine(Path.GetDirectoryName(hostAppInstance.PathToExe), hostAppInstance.HostAppGroup.PluginFolder);

						if (sweepObsolete) {
							UninstallAllObsoletePlugins();
						}

						if (!Directory.Exists(hostPluginFolder)) {
							installerProcess.CreateDirectory(hostPluginFolder);
						}

						succeeded = true; // Empty plugin folder is still a success.
						bool upiaSkipped = false;

						foreach (PluginArtifact artifact in hostAppInstance.PluginArtifacts) {
							// Panel artifacts are never copied. A failed panel install only sets
							// the flag that tags the success log line.
							if (artifact.Destination == PluginArtifact.DestinationType.AdobeUPIA) {
								if (!InstallUPIAArtifact(hostAppInstance, artifact)) {
									upiaSkipped = true;
								}
								continue;
							}

							string sourcePath = GetArtifactSourcePath(artifact);
							string destinationPath = GetArtifactDestination(artifact, hostAppInstance);
							// Each copy overwrites succeeded, and the loop stops at the first
							// false. The final value is therefore true only when every copy
							// succeeded, and a failed copy leaves IsPluginInstalled unchanged.
							succeeded = installerProcess.FileSystemCopy(sourcePath, destinationPath);

							if (!succeeded) {
								break;
							}
						}

						if (succeeded) {
							Logger.Instance.WriteLine("Successfully installed plugin artifacts: {0}{1}",
								hostAppInstance.DisplayName,
								upiaSkipped ? " (panel install failed)" : string.Empty);
							hostAppInstance.IsPluginInstalled = true;
						}
					}
				}
			}

			// The && short-circuits, so when reconcileUPIAIfNeeded is false the pending-reconcile
			// flag is not consumed. InstallAllPlugins relies on this to run a single reconcile
			// after its whole loop.
			if (reconcileUPIAIfNeeded && AdobeUPIA.ConsumeNeedsPanelReconcile()) {
				ReconcileUPIAPanels();
			}

			ReportInstallStatusToUICore();

			return succeeded;
		}

		/// <summary>
		/// Installs or upgrades one panel bundle and returns false only when AdobeUPIA.Install
		/// fails. A skip because the bundle is already current also returns true. Legacy CEP
		/// folders are deleted first on every path. Both current and former bundle names are
		/// removed before a fresh install, so an old name and the new one are not left registered
		/// side by side.
		/// </summary>
		private bool InstallUPIAArtifact(HostAppInstance hostAppInstance, PluginArtifact artifact)
		{
			DeleteLegacyCepFolders(artifact);

			string zipFile = GetArtifactSourcePath(artifact);
			// The version is read from the packaged archive and decides whether an install or
			// upgrade is needed.
			string packagedBundleVersion = AdobeUPIA.ExtensionBundleVersionFromZxp(zipFile);
			var appHostType = hostAppInstance.HostAppGroup.Type;

			if (!AdobeUPIA.ShouldInstallOrUpgrade(
				appHostType,
				artifact.BundleName,
				artifact.FormerBundleNames,
				packagedBundleVersion)) {
				Logger.Instance.WriteLine(
					"UPIA panel '{0}' already installed (version {1}) — skipping remove/install",
					artifact.BundleName ?? artifact.Name,
					AdobeUPIA.InstalledVersionForBundleNameOrFormer(
						appHostType,
						artifact.BundleName,
						artifact.FormerBundleNames) ?? "?");

				// Repair shared-name manifest duplicates when the current bundle is already present.
				if (AdobeUPIA.IsCurrentBundleInstalled(appHostType, artifact.BundleName)
					&& artifact.FormerBundleNames != null
					&& artifact.FormerBundleNames.Count > 0) {
					// Passes null for the current bundle name and only the former names, so the
					// present bundle is left installed.
					AdobeUPIA.RemoveKnownPluginNames(
						appHostType,
						null,
						artifact.FormerBundleNames);
				}
				return true;
			}

			// Logs only; the same remove-then-install path below serves both a first install and
			// an upgrade.
			if (!string.IsNullOrEmpty(packagedBundleVersion) &&
				AdobeUPIA.IsCurrentBundleInstalled(appHostType, artifact.BundleName)) {
				Logger.Instance.WriteLine(
					"UPIA upgrading panel '{0}' to version {1}",
					artifact.BundleName ?? artifact.Name,
					packagedBundleVersion);
			}

			AdobeUPIA.RemoveKnownPluginNames(
				appHostType,
				artifact.BundleName,
				artifact.FormerBundleNames);

			if (!AdobeUPIA.Install(zipFile)) {
				Logger.Instance.WriteLine("UPIA panel install failed for '{0}' — continuing", artifact.Name);
				return false;
			}

			// The packaged version is recorded only after a successful install, so a failed
			// attempt leaves the earlier record in place.
			AdobeUPIA.RecordPackagedVersion(
				appHostType,
				artifact.BundleName,
				packagedBundleVersion);
			return true;
		}

		/// <summary>
		/// One reconcile pass over all installed, non-obsolete hosts: installs or upgrades
		/// Adobe panels that still need it. Returns true if a panel was installed this pass.
		/// </summary>
		private bool ReconcileUPIAPanelsOnce()
		{
			// The pre-check below skips panels that need no change. This matters because
			// InstallUPIAArtifact also returns true when it skips, which would otherwise set
			// installedAny on every pass and force all four passes.
			bool installedAny = false;

			foreach (HostAppGroup group in GetAllHostApps()) {
				foreach (HostAppInstance instance in group.HostAppInstances) {
					if (!instance.IsHostAppInstalled || instance.IsPluginObsolete) {
						continue;
					}

					foreach (PluginArtifact artifact in instance.PluginArtifacts) {
						if (artifact.Destination != PluginArtifact.DestinationType.AdobeUPIA) {
							continue;
						}

						string zipFile = GetArtifactSourcePath(artifact);
						string packagedVersion = AdobeUPIA.ExtensionBundleVersionFromZxp(zipFile);
						if (!AdobeUPIA.ShouldInstallOrUpgrade(
							instance.HostAppGroup.Type,
							artifact.BundleName,
							artifact.FormerBundleNames,
							packagedVersion)) {
							continue;
						}
						if (InstallUPIAArtifact(instance, artifact)) {
							installedAny = true;
						}
					}
				}
			}

			return installedAny;
		}

		// Iterate until a pass installs nothing, bounded to a fixed number of passes.
		private const int kMaxReconcilePasses = 4;

		/// <summary>
		/// Repeats single passes until one installs nothing, with at most kMaxReconcilePasses
		/// passes. For example, if pass 1 installs a panel and pass 2 installs none, the loop stops
		/// after two passes with one "repeating" log line.
		/// </summary>
		private void ReconcileUPIAPanels()
		{
			Logger.Instance.WriteLine("UPIA: reconciling panels after install (shared-name repair)");

			for (int pass = 1; pass <= kMaxReconcilePasses; pass++) {
				bool installedThisPass = ReconcileUPIAPanelsOnce();
				if (!installedThisPass) {
					break;
				}
				// The repeat message is skipped on the last pass, because no further pass follows
				// it.
				if (pass < kMaxReconcilePasses) {
					Logger.Instance.WriteLine(
						"UPIA: reconcile pass {0} installed panel(s) — repeating", pass);
				}
			}

			// Called again and its result discarded, so a reconcile request raised during these
			// passes is not carried into a later call.
			AdobeUPIA.ConsumeNeedsPanelReconcile();
		}

		/// <summary>
		/// Removes one host's artifacts and returns true only if every needed native delete
		/// succeeded. Nothing is removed when the host is missing, has nothing to remove, or is
		/// running; in those cases the method returns false. Panels are removed per bundle unless
		/// skipUPIA is set or another host still needs the bundle. Native files shared with other
		/// installed hosts are left in place.
		/// </summary>
		public bool UninstallPlugin(HostAppInstance hostAppInstance, bool skipUPIA = false, bool sweepObsolete = true)
		{
			if (hostAppInstance.PluginArtifacts.Count == 0) {
				return true;
			}

			bool succeeded = false;

			RefreshRunningHostApps();

			// Only need to uninstall if a compatible host app was found.
			if (hostAppInstance.IsHostAppInstalled && ShouldAttemptPluginUninstall(hostAppInstance) && !hostAppInstance.IsRunning) {
				Logger.Instance.WriteLine("Uninstalling plugin artifacts: {0}{1}", hostAppInstance.DisplayName, skipUPIA ? " (natives only)" : string.Empty);
				if (installerProcess.Launch()) {
					// An obsolete instance skips the sweep. UninstallAllObsoletePlugins calls back
					// into this method for obsolete instances, so this check keeps the sweep from
					// re-entering itself.
					if (sweepObsolete && !hostAppInstance.IsPluginObsolete) {
						UninstallAllObsoletePlugins();
					}

					succeeded = true;

					foreach (PluginArtifact artifact in hostAppInstance.PluginArtifacts) {
						// Computed before the panel branch because a native delete uses it; for
						// panel artifacts the value is unused.
						string destinationPath = GetArtifactDestination(artifact, hostAppInstance);

						if (artifact.Destination == PluginArtifact.DestinationType.AdobeUPIA) {
							if (skipUPIA) {
								continue;
							}

							// Keeps the shared panel when any other non-obsolete host that uses
							// the same bundle name still has native files on disk.
							if (OtherHostsNeedUPIABundle(artifact, hostAppInstance)) {
								Logger.Instance.WriteLine(
									"UPIA uninstall skip '{0}' — other hosts still have natives",
									artifact.BundleName ?? artifact.Name);
								continue;
							}

							Logger.Instance.WriteLine(
								"UPIA uninstall panel '{0}' (bundle '{1}')",
								artifact.Name,
								artifact.BundleName ?? string.Empty);

							AdobeUPIA.RemoveKnownPluginNames(
								hostAppInstance.HostAppGroup.Type,
								artifact.BundleName,
								artifact.FormerBundleNames);
							DeleteLegacyCepFolders(artifact);
							continue;
						}

						// Deletes only when no other installed host has an artifact at the same
						// destination. For example, two host versions sharing one panel folder
						// give a count of 1 here, so the folder stays and succeeded keeps its
						// earlier value.
						if (GetArtifactRefCount(artifact, hostAppInstance) == 0) {
							succeeded = installerProcess.FileSystemDelete(destinationPath);
						}

						if (!succeeded) {
							Logger.Instance.WriteLine("Failed to remove plugin artifact: {0} - '{1}'", hostAppInstance.DisplayName, destinationPath);
							break;
						}
					}

					if (succeeded) {
						Logger.Instance.WriteLine("Successfully uninstalled plugin artifacts: {0}", hostAppInstance.DisplayName);
						hostAppInstance.IsPluginInstalled = false;
					}
				}
			}

			ReportInstallStatusToUICore();

			return succeeded;
		}

		/// <summary>
		/// Returns false when any installed host that has artifacts runs an outdated plugin or is
		/// missing a plugin that is not obsolete. Hosts that are not installed, and obsolete hosts
		/// without a plugin, never make it false.
		/// </summary>
		public bool PluginsAreInstalledForAllHostApps()
		{
			bool allPluginsAreInstalled = true;

			foreach (HostAppGroup hostAppGroup in GetAllHostApps()) {
				foreach (HostAppInstance hostAppInstance in hostAppGroup.HostAppInstances) {
					if (hostAppInstance.PluginArtifacts.Count != 0 && hostAppInstance.IsHostAppInstalled) {
						if ((hostAppInstance.IsPluginInstalled && !IsLatestPluginInstalled(hostAppInstance)) || (!hostAppInstance.IsPluginInstalled && !hostAppInstance.IsPluginObsolete)) {
							allPluginsAreInstalled = false;
							break;
						}
					}
				}
			}

			return allPluginsAreInstalled;
		}

		/// <summary>
		/// Installs or upgrades every eligible host and prints
		/// {"results":{...},"installStatus":{...}} to the console. Obsolete plugins are swept once
		/// up front. Each per-host call then passes false for sweeping and for reconcile, so both
		/// happen once for the whole batch. The batch list refresh is closed in finally even if an
		/// install throws.
		/// </summary>
		public void InstallAllPlugins()
		{
			var allHostApps = GetAllHostApps();
			var runningApplications = false;
			var succeeded = true;

			AdobeUPIA.BeginBatchListRefresh(false);
			try {
				UninstallAllObsoletePlugins();

				foreach (HostAppGroup hostAppGroup in allHostApps) {
					foreach (HostAppInstance hostAppInstance in hostAppGroup.HostAppInstances) {
						// Records whether any host was running when last checked, so the caller
						// can report it.
						runningApplications = runningApplications || hostAppInstance.IsRunning;
						if (hostAppInstance.IsHostAppInstalled && !hostAppInstance.IsPluginObsolete) {
							// Install latest only.
							bool needsInstall = false;
							if (hostAppInstance.IsPluginInstalled) {
								needsInstall = !IsLatestPluginInstalled(hostAppInstance);

							} else {
								needsInstall = true;
							}

							if (needsInstall) {
								// Native files only (skipUPIA true) and no sweep; panels are
								// upgraded in place by the install that follows.
								UninstallPlugin(hostAppInstance, true, false);
							}

							if (!hostAppInstance.IsPluginInstalled) {
								// && short-circuits, so after the first failed install the later
								// hosts in this run are not attempted and succeeded stays false.
								succeeded = succeeded && InstallPlugin(hostAppInstance, false, false);
							}
						}
					}
				}

				// One sweep after the full loop — per-host reconcile is incomplete.
				if (AdobeUPIA.ConsumeNeedsPanelReconcile()) {
					ReconcileUPIAPanels();
				}
			}
			finally {
				AdobeUPIA.EndBatchListRefresh();
			}
			// The sign-in probe runs after the batch; ApplyCreativeCloudNotSignedInError then
			// reads its result to override the success flag.
			AdobeUPIA.ProbeCreativeCloudSignIn();

			var installStatus = ConstructInstallStatusJSON();
			var results = new JObject
			{
				new JProperty("succeeded", succeeded),
				new JProperty("runningApplications", runningApplications)
			};

			ApplyCreativeCloudNotSignedInError(results);

			Console.Write(new JObject
			{
				new JProperty("results", results),
				new JProperty("installStatus", installStatus)
			}.ToString());
		}

		/// <summary>
		/// Removes panels once for all hosts, then obsolete plugins, then each host that still has
		/// something to remove, and prints the same console JSON shape as InstallAllPlugins. As in
		/// the install loop, &amp;&amp; stops further uninstalls after the first failure. A false
		/// result from EndBatchListRefresh also marks the run failed.
		/// </summary>
		public void UninstallAllPlugins()
		{
			var succeeded = true;

			AdobeUPIA.BeginBatchListRefresh(true);
			try {
				// Remove Adobe UPIA panels once (shared bundles across hosts).
				UninstallUPIAPanels();
				UninstallAllObsoletePlugins();

				foreach (HostAppGroup hostAppGroup in GetAllHostApps()) {
					// ToList fixes the set of candidates before uninstalling, because each
					// uninstall changes IsPluginInstalled, which ShouldAttemptPluginUninstall
					// reads.
					hostAppGroup.HostAppInstances
						.Where(instance => ShouldAttemptPluginUninstall(instance))
						.ToList()
						.ForEach(instance => succeeded = succeeded && UninstallPlugin(instance, false, false));
				}
			}
			finally {
				if (!AdobeUPIA.EndBatchListRefresh()) {
					succeeded = false;
				}
			}
			AdobeUPIA.ProbeCreativeCloudSignIn();

			var installStatus = ConstructInstallStatusJSON();
			var results = new JObject(new JProperty("succeeded", succeeded));
			ApplyCreativeCloudNotSignedInError(results);

			Console.Write(new JObject
			{
				new JProperty("results", results),
				new JProperty("installStatus", installStatus)
			}.ToString());
		}

		/// <summary>
		/// Prints one entry per non-obsolete instance that has artifacts, including hosts that are
		/// not installed. Their hostAppInstalled is false and their path and appRoot are null when
		/// PathToExe is null. succeeded is true unless the sign-in check overrides it.
		/// </summary>
		public void ListPlugins()
		{
			var allHostApps = GetAllHostApps();

			// The install status is built before the sign-in probe; only the results object is
			// affected by the probe's outcome.
			var installStatus = ConstructInstallStatusJSON();
			AdobeUPIA.ProbeCreativeCloudSignIn();
			var listResults = new JObject
			{
				new JProperty("plugins",
					new JArray(allHostApps.SelectMany(g => g.HostAppInstances.Where(entry => 
							!entry.IsPluginObsolete && entry.PluginArtifacts.Count != 0),
						(g, i) => new JObject
						{
							new JProperty("installed", i.IsPluginInstalled),
							new JProperty("installedVersion", i.InstalledPluginVersion),    // Installed version
							new JProperty("latestVersion", i.LatestPluginVersion),		// Latest version
							new JProperty("hostAppInstalled", i.IsHostAppInstalled),	// Host is installed
							new JProperty("path", getPluginFolderPath(i.PathToExe, g.PluginFolder)),	// Plugin folder (not always <host_root>\Support Files\Plug-Ins)
							new JProperty("appRoot",getAppRoot(i.PathToExe, i.DisplayName)),
							new JProperty("shortName", lookupShortName(i.DisplayName))

						}))),
				new JProperty("succeeded", true)
			};
			ApplyCreativeCloudNotSignedInError(listResults);

			Console.Write(new JObject
			{
				new JProperty("results", listResults),
				new JProperty("installStatus", installStatus)
			}.ToString());
		}

		// Convert display name to short name
		public string lookupShortName(string displayName) {

			// Exact, case-sensitive match on the whole display name; any name not listed comes
			// back unchanged.
			switch(displayName) {
				case "Adobe After Effects CC 2015":
					return "AE2015";
				case "Adobe After Effects CC 2016":
					return "AE2016";
				case "Adobe After Effects CC 2017":
					return "AE2017";
				case "Adobe After Effects CC 2018":
					return "AE2018";
				case "Adobe After Effects CC 2019":
					return "AE2019";
				case "Adobe After Effects 2020":
					return "AE2020";
				case "Adobe After Effects 2021":
					return "AE2021";
				case "Adobe After Effects 2022":
					return "AE2022";
				case "Adobe After Effects 2023":
					return "AE2023";
				case "Adobe After Effects 2024":
					return "AE2024";
				case "Adobe After Effects 2025":
					return "AE2025";
				case "Adobe After Effects 2026":
					return "AE2026";
				case "Adobe After Effects 2027":
					return "AE2027";
				case "Adobe After Effects (Beta)":
					return "AEBETA";
				case "Adobe Illustrator CC 2014":
					return "AI2014";
				case "Adobe Illustrator CC 2015":
					return "AI2015";
				case "Adobe Illustrator CC 2016":
					return "AI2016";
				case "Adobe Illustrator CC 2017":
					return "AI2017";
				case "Adobe Illustrator CC 2018":
					return "AI2018";
				case "Adobe Illustrator CC 2019":
					return "AI2019";
				case "Adobe Illustrator 2020":
					return "AI2020";
				case "Adobe Illustrator 2021":
					return "AI2021";
				case "Adobe Illustrator 2022":
					return "AI2022";
				case "Adobe Illustrator 2023":
					return "AI2023";
				case "Adobe Illustrator 2024":
					return "AI2024";
				case "Adobe Illustrator 2025":
					return "AI2025";
				case "Adobe Illustrator 2026":
					return "AI2026";
				case "Adobe Illustrator 2027":
					return "AI2027";
				case "Adobe Illustrator (Beta)":
					return "AIBETA";
				case "Adobe InCopy CC 2015":
					return "IC2015";
				case "Adobe InCopy CC 2016":
					return "IC2016";
				case "Adobe InCopy CC 2017":
					return "IC2017";
				case "Adobe InCopy CC 2018":
					return "IC2018";
				case "Adobe InCopy CC 2019":
					return "IC2019";
				case "Adobe InCopy 2020":
					return "IC2020";
				case "Adobe InCopy 2021":
					return "IC2021";
				case "Adobe InCopy 2022":
					return "IC2022";
				case "Adobe InCopy 2023":
					return "IC2023";
				case "Adobe InCopy 2024":
					return "IC2024";
				case "Adobe InCopy 2025":
					return "IC2025";
				case "Adobe InCopy 2026":
					return "IC2026";
				case "Adobe InCopy 2027":
					return "IC2027";
				case "Adobe InCopy 2027 (Beta)":
					return "IC2027BETA";
				case "Adobe InDesign CC 2015":
					return "ID2015";
				case "Adobe InDesign CC 2016":
					return "ID2016";
				case "Adobe InDesign CC 2017":
					return "ID2017";
				case "Adobe InDesign CC 2018":
					return "ID2018";
				case "Adobe InDesign CC 2019":
					return "ID2019";
				case "Adobe InDesign 2020":
					return "ID2020";
				case "Adobe InDesign 2021":
					return "ID2021";
				case "Adobe InDesign 2022":
					return "ID2022";
				case "Adobe InDesign 2023":
					return "ID2023";
				case "Adobe InDesign 2024":
					return "ID2024";
				case "Adobe InDesign 2025":
					return "ID2025";
				case "Adobe InDesign 2026":
					return "ID2026";
				case "Adobe InDesign 2027":
					return "ID2027";
				case "Adobe InDesign 2027 (Beta)":
					return "ID2027BETA";
				case "Adobe Photoshop CC 2015":
					return "PS2015";
				case "Adobe Photoshop CC 2016":
					return "PS2016";
				case "Adobe Photoshop CC 2017":
					return "PS2017";
				case "Adobe Photoshop CC 2018":
					return "PS2018";
				case "Adobe Photoshop CC 2019":
					return "PS2019";
				case "Adobe Photoshop 2020":
					return "PS2020";
				case "Adobe Photoshop 2021":
					return "PS2021";
				case "Adobe Photoshop 2022":
					return "PS2022";
				case "Adobe Photoshop 2023":
					return "PS2023";
				case "Adobe Photoshop 2024":
					return "PS2024";
				case "Adobe Photoshop 2025":
					return "PS2025";
				case "Adobe Photoshop 2026":
					return "PS2026";
				case "Adobe Photoshop 2027":
					return "PS2027";
				case "Adobe Photoshop (Beta)":
					return "PSBETA";	
			}
			
			return displayName;
		}

		/// <summary>
		/// Joins the executable's directory with the plugin folder, and GetFullPath normalizes the
		/// result. For example, "c:\apps\host\host.exe" with "plug-ins" gives
		/// "c:\apps\host\plug-ins".
		/// </summary>
		public string getPluginFolderPath(string pathToExe, string pluginFolder) {
			if (pathToExe == null) {
				return null;
			}

			// A relative folder containing ".." is resolved here, so the result may lie outside
			// the executable's directory.
			return Path.GetFullPath(getExeRoot(pathToExe) + "\\" + pluginFolder);
		}

		// this should probably be pushed to manifest, but we'd have to update all plugins
		public static string getAppRoot(string pathToExe, string displayName) {
			
			if (pathToExe == null) {
				return null;
			}
			
			// Find a known substring
			int start = pathToExe.ToLower().IndexOf(displayName.ToLower());
			if (start < 0) {
				return null;
			}
			
			int end = start + displayName.Length;
			
			// truncate the rest of the path, not relevant:
			return pathToExe.Substring(0, end);

		}

		public string getExeRoot(string pathToExe) {
			if (pathToExe == null) {
				return null;
			}

			return Path.GetDirectoryName(pathToExe);
		}


		/// <summary>
		/// Uninstalls every instance flagged both installed and obsolete. The default
		/// sweepObsolete=true is harmless here, because UninstallPlugin skips the sweep for
		/// obsolete instances.
		/// </summary>
		public void UninstallAllObsoletePlugins()
		{
			foreach (HostAppGroup hostAppGroup in GetAllHostApps()) {
				hostAppGroup.HostAppInstances
					.Where(instance => instance.IsPluginInstalled && instance.IsPluginObsolete)
					.ToList()
					.ForEach(instance => UninstallPlugin(instance));
			}
		}

		/// <summary>
		/// Ends the helper process started by the Launch calls in install and uninstall.
		/// </summary>
		public void ExitInstallerProcess()
		{
			installerProcess.Exit();
		}

		public string GetPluginVersion(HostAppInstance instance)
		{
			return GetPluginVersionHelper(instance, PluginLocation.ArtifactSource);
		}

		public string GetInstalledPluginVersion(HostAppInstance instance)
		{
			return GetPluginVersionHelper(instance, PluginLocation.ArtifactDestination);
		}

		#endregion

		#region Install Status Functions

		/// <summary>
		/// Returns the PrivateBuild string of the first file artifact that exists and carries a
		/// non-empty one, or an empty string. Folder artifacts are never read. If neither side has
		/// version info, both calls give empty strings and IsLatestPluginInstalled counts the
		/// versions as equal.
		/// </summary>
		private string GetPluginVersionHelper(HostAppInstance instance, PluginLocation location)
		{
			string version = string.Empty;

			foreach(PluginArtifact fsItem in instance.PluginArtifacts) {
				if (fsItem.Type == PluginArtifact.FileSystemItemType.File) {
					string fpath = (location == PluginLocation.ArtifactDestination) ? GetArtifactDestination(fsItem, instance) : GetArtifactSourcePath(fsItem);
					if (File.Exists(fpath)) {
						FileVersionInfo vInfo = FileVersionInfo.GetVersionInfo(fpath);
						if (vInfo != null) {
							version = vInfo.PrivateBuild ?? string.Empty;
						}

						if(!string.IsNullOrEmpty(version)) {
							break;
						}
					}
				}
			}

			return version;
		}

		// Returns list of installed apps and plugins that are considered installed by the user
		// I.e. Obsolete plugins are not counted
		private void GetInstallStatus(ref List<string> installedApps, ref List<string> installedPlugins)
		{
			foreach (HostAppGroup hostAppGroup in GetAllHostApps()) {
				foreach (HostAppInstance instance in hostAppGroup.HostAppInstances) {
					if (instance.IsHostAppInstalled && !instance.IsPluginObsolete) {
						installedApps.Add(instance.DisplayName);
						if (instance.IsPluginInstalled) {
							installedPlugins.Add(instance.DisplayName);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds the installStatus object that every console command prints.
		/// </summary>
		private JObject ConstructInstallStatusJSON()
		{
			var installedApps = new List<string>();
			var installedPlugins = new List<string>();

			GetInstallStatus(ref installedApps, ref installedPlugins);

			return new JObject
			{
				new JProperty("installedHostApps", installedApps),
				new JProperty("installedPlugins", installedPlugins)
			};
		}

		private void ReportInstallStatusToUICore()
		{
		}

		#endregion

		/// <summary>
		/// For each instance, tries its search hints in manifest order and keeps the first path
		/// found. A hint of an unhandled type yields an empty path and the next hint is tried. When
		/// no hint matches, PathToExe is left as it was.
		/// </summary>
		private void SetHostAppInstallState(HostAppGroup group)
		{
			foreach (HostAppInstance instance in group.HostAppInstances) {
				foreach (SearchInfo searchInfo in instance.SearchInfo) {
					var appInstallPath = string.Empty;
					switch (searchInfo.Type) {
						case HostAppLocatorHintEnum.RegKey:
							appInstallPath = PathFromRegKeyHint(instance, searchInfo, instance.ExeFileName);
							break;
						case HostAppLocatorHintEnum.ProgramFiles:
							appInstallPath = PathFromProgramFilesHint(searchInfo.Value, instance.ExeFileName, false);
							break;
						case HostAppLocatorHintEnum.ProgramFiles32:
							appInstallPath = PathFromProgramFilesHint(searchInfo.Value, instance.ExeFileName, true);
							break;
						case HostAppLocatorHintEnum.StartMenu:
							appInstallPath = PathFromStartMenuHint(searchInfo.Value, instance.ExeFileName);
							break;
					}
					if (!string.IsNullOrEmpty(appInstallPath)) {
                        // Lock down the path to avoid case mismatches.
                        instance.PathToExe = appInstallPath.ToLower();
                        break;
					}
				}
			}
		}

		/// <summary>
		/// Keys installed, non-obsolete hosts by lowercased executable path. Two instances with the
		/// same path leave only the later one.
		/// </summary>
		private Dictionary<string, HostAppInstance> GetInstalledHostApps()
		{
			var allHostApps = GetAllHostApps();
			var installedHostApps = new Dictionary<string, HostAppInstance>();

			foreach (var hostAppGroup in allHostApps)
				foreach (var hostAppInstance in hostAppGroup.HostAppInstances)
					if (hostAppInstance.IsHostAppInstalled && !hostAppInstance.IsPluginObsolete)
						installedHostApps[hostAppInstance.PathToExe.ToLower()] = hostAppInstance;

			return installedHostApps;
		}

		/// <summary>
		/// Marks hosts whose executable is running and hooks their exit. The WMI row supplies the
		/// executable path, and Process.GetProcesses supplies the Process objects, joined by ID.
		/// This only ever sets IsRunning to true; HostAppProcess_Exited clears it. An exception
		/// while enumerating ends the scan silently, so hosts not yet reached keep their previous
		/// flag.
		/// </summary>
		private void RefreshRunningHostApps()
		{
			var installedApps = GetInstalledHostApps();

			using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
			using (ManagementObjectCollection results = searcher.Get()) {
				var query = from p in Process.GetProcesses()
							join mo in results.Cast<ManagementObject>()
							on p.Id equals (int)(uint)mo["ProcessId"]
							select new
							{
								Path = mo["ExecutablePath"] as string,
								ID = (int)(uint)mo["ProcessId"]
							};

				try {
					foreach (var p in query) {
						HostAppInstance app = null;
						if (p.Path != null && installedApps.TryGetValue(p.Path.ToLower(), out app)) {
							// A process that exits or denies access while it is looked up is
							// skipped, and the hosts after it are still flagged.
							try {
								// The Exited handler runs on another thread, so the dictionary is
								// locked; a process already tracked is reused and hooked once.
								lock (runningHostApps) {
									Process process = runningHostApps.Keys.FirstOrDefault(tracked => tracked.Id == p.ID) ?? Process.GetProcessById(p.ID);
									if (process != null) {
										app.IsRunning = true;
										// Running processes are tracked so the Exited handler can clear
										// IsRunning.
										runningHostApps[process] = app;
										process.EnableRaisingEvents = true;
										// Removing before adding leaves exactly one subscription,
										// even for a process that was already tracked.
										process.Exited -= HostAppProcess_Exited;
										process.Exited += HostAppProcess_Exited;
									}
								}
							}
							catch (Exception) {
							}
						}
					}
				}
				catch (Exception) {
				}
			}
		}

		/// <summary>
		/// Runs when a tracked process exits: clears IsRunning, unhooks the handler and stops
		/// tracking the process. A process not in the map is ignored.
		/// </summary>
		private void HostAppProcess_Exited(object sender, EventArgs e)
		{
			Process process = sender as Process;
			HostAppInstance instance = null;
			lock (runningHostApps) {
				if (process != null && runningHostApps.TryGetValue(process, out instance)) {
					instance.IsRunning = false;
					process.Exited -= HostAppProcess_Exited;
					runningHostApps.Remove(process);
				}
			}
		}

		/// <summary>
		/// Reads the default string value of a key given as "&lt;hive&gt;\&lt;path&gt;". Only the
		/// local-machine and classes-root hives are handled. The hive prefix and its separator are
		/// cut off: with prefix "HKLM", "HKLM\Software\X" becomes "Software\X". The key is opened
		/// in the 32-bit registry view and always closed. Returns null when the key cannot be
		/// opened.
		/// </summary>
		static string ReadRegValue(IntPtr regHive, string fullRegKeyName)
		{
			int status;
			IntPtr hKey = IntPtr.Zero;
			string regValue = null;

			string subKey = string.Empty;
			if (regHive == RegistryConstants.HKEY_LOCAL_MACHINE) {
				subKey = fullRegKeyName.Substring(Constants.RegKeyHives.HKLM.Length + 1);
			}
			else if (regHive == RegistryConstants.HKEY_CLASSES_ROOT) {
				subKey = fullRegKeyName.Substring(Constants.RegKeyHives.HKCR.Length + 1);
			}

			status = PInvoke.RegOpenKeyEx(regHive, subKey, 0, RegistryConstants.QUERY_VALUE | RegistryConstants.ENUMERATE_SUBKEYS | RegistryConstants.WOW64_32KEY, ref hKey);
			if (status == Win32Errors.ERROR_SUCCESS) {
				try {
					regValue = RegQueryStringValue(hKey, subKey);
				}
				finally {
					if (hKey != IntPtr.Zero)
						PInvoke.RegCloseKey(hKey);
				}
			}
			return regValue;
		}

		/// <summary>
		/// Turns a registry value into an executable path or an empty string. Surrounding quotes
		/// are trimmed, then everything from the last occurrence of the exe name onward is cut,
		/// unless that occurrence is at index 0. For example, "C:\App\host.exe" with "host.exe"
		/// becomes "C:\App\", which is a directory, so "C:\App\host.exe" is returned if that file
		/// exists.
		/// </summary>
		static string GetPathFromRegValue(string regValue, string hostAppExeName, string displayName)
		{
			string hostAppPathFromReg = string.Empty;
			string cleanVal = regValue.Trim(new char[] { '"' });
            int endingIndex = cleanVal.LastIndexOf(hostAppExeName);
            if (endingIndex > 0) {
				cleanVal = cleanVal.Substring(0, endingIndex);
			}

			// if the path references the executable directly, as some 2017 builds do (this change occurred between RCs)
			// just return that path
			if (File.Exists(cleanVal) && getAppRoot(cleanVal, displayName) != null) {
				hostAppPathFromReg = cleanVal;
			}
			else if (Directory.Exists(cleanVal)) {
				cleanVal = Path.Combine(cleanVal, hostAppExeName);
				if (File.Exists(cleanVal)) {
					hostAppPathFromReg = cleanVal;
				}
			}

			return hostAppPathFromReg;
		}

		/// <summary>
		/// Dispatches on the hive prefix of the hint value. Any other prefix gives an empty path,
		/// and exceptions are logged and also give an empty path.
		/// </summary>
		static string PathFromRegKeyHint(HostAppInstance app, SearchInfo searchInfo, string hostAppExeName)
		{
			var hostAppPathFromReg = string.Empty;
			try {
				string regValue = string.Empty;
				string regKey = searchInfo.Value;
				
				if (regKey.StartsWith(Constants.RegKeyHives.HKCR)) {
					regValue = ReadRegValue(RegistryConstants.HKEY_CLASSES_ROOT, regKey);
				}

				if (regKey.StartsWith(Constants.RegKeyHives.HKLM)) {
					regValue = ReadRegValue(RegistryConstants.HKEY_LOCAL_MACHINE, regKey);
				}
				
				if (!string.IsNullOrEmpty(regValue)) {
					hostAppPathFromReg = GetPathFromRegValue(regValue, hostAppExeName, app.DisplayName);
				}
			}
			catch (Exception ex) {
				hostAppPathFromReg = string.Empty;
				Logger.Instance.WriteLine(ex.ToString());
			}

			return hostAppPathFromReg;
		}

		/// <summary>
		/// Looks for &lt;program files&gt;\&lt;relative path&gt;\&lt;exe&gt;. On a 64-bit OS,
		/// unless force32 is set, the folder is read from the environment variable named by
		/// PROGRAMW6432; otherwise the ProgramFiles special folder is used, which for a 32-bit
		/// process on a 64-bit OS is the x86 folder.
		/// </summary>
		static string PathFromProgramFilesHint(string hostAppRelativePath, string hostAppExeName, bool force32)
		{
			string hostAppPath = string.Empty;
			string programFilesDir = string.Empty;
			try {
				if (Environment.Is64BitOperatingSystem && !force32) {
					programFilesDir = Environment.GetEnvironmentVariable(Constants.PathVariables.PROGRAMW6432);
				}
				else {
					programFilesDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
				}

				if (!string.IsNullOrEmpty(programFilesDir)) {
					string hostAppFullPath = Path.Combine(programFilesDir, hostAppRelativePath, hostAppExeName);
					if (File.Exists(hostAppFullPath)) {
						hostAppPath = hostAppFullPath;
					}
				}
			}
			catch (Exception ex) {
				hostAppPath = string.Empty;
				Logger.Instance.WriteLine(ex.ToString());
			}

			return hostAppPath;
		}

		/// <summary>
		/// Resolves a shortcut in the current user's start-menu Programs folder, trying the name as
		/// given and then with ".lnk". The target is accepted only if it exists and its file name
		/// matches the expected exe name. Any failure, including COM errors, is logged and gives an
		/// empty string.
		/// </summary>
		static string PathFromStartMenuHint(string hostAppRelativePath, string hostAppExeName)
		{
			string hostAppPath = string.Empty;
			string startMenuDir = Environment.GetFolderPath(Environment.SpecialFolder.Programs);

			try {
				if (!string.IsNullOrEmpty(startMenuDir)) {
					string hostAppSymlinkFullPath = Path.Combine(startMenuDir, hostAppRelativePath);
					// shortcut name could drop the extension (e.g. Adobe Bridge 2020.lnk)
					if (!File.Exists(hostAppSymlinkFullPath)) {
						hostAppSymlinkFullPath = hostAppSymlinkFullPath + ".lnk";
					}
					if (File.Exists(hostAppSymlinkFullPath)) {
						IWshRuntimeLibrary.WshShell WshShell = new IWshRuntimeLibrary.WshShell();
						IWshRuntimeLibrary.IWshShortcut shortCut = WshShell.CreateShortcut(hostAppSymlinkFullPath) as IWshRuntimeLibrary.IWshShortcut;
						if (shortCut != null && !string.IsNullOrEmpty(shortCut.TargetPath) && File.Exists(shortCut.TargetPath)) {
							string exeName = Path.GetFileName(shortCut.TargetPath);
							// An ordinal match, ignoring case, against the file name of the
							// shortcut target.
							if (string.Equals(hostAppExeName, exeName, StringComparison.OrdinalIgnoreCase)) { // exe on file system could be an upper/lower case mix and still points to the requested app
								hostAppPath = shortCut.TargetPath;
							}
						}
					}
				}
			}
			catch (Exception ex) {
				hostAppPath = string.Empty;
				Logger.Instance.WriteLine(ex.ToString());
			}

			return hostAppPath;
		}

		/// <summary>
		/// Reads the key's default (unnamed) value. The buffer starts at 1024 bytes and doubles
		/// while the call reports more data (1024, 2048, 4096, ...). Only REG_SZ values are
		/// decoded; other types and failures give an empty string.
		/// </summary>
		private static string RegQueryStringValue(IntPtr key, string regKeyName)
		{
			int status = 0;
			int type = 0;
			Int32 buffSize = 1024;
			int len = buffSize;
			string strValue = string.Empty;
			Byte[] buff = new byte[buffSize];

			try {
				while ((status = PInvoke.RegQueryValueEx(key, "", System.IntPtr.Zero, ref type, buff, ref len)) == Win32Errors.ERROR_MORE_DATA) {
					// Keep reallocating buffer till it's big enough
					buffSize *= 2;
					len = buffSize;
					buff = new byte[buffSize];
				}

				if (status == Win32Errors.ERROR_SUCCESS) {
					if (type == RegistryValueTypes.REG_SZ) {
						// len is in bytes and UTF-16 uses 2 per character, so a 20-byte value
						// gives 10 characters; the trailing null that a value can carry is dropped.
						strValue = Encoding.Unicode.GetString(buff, 0, len).TrimEnd('\0');
					}
				}
			}
			catch (Exception ex) {
				strValue = string.Empty;
				Logger.Instance.WriteLine(ex.ToString());
			}

			return strValue;
		}

		/// <summary>
		/// Leaves the body unchanged unless the last probe found the user not signed in. In that
		/// case it forces succeeded to false and adds the errorCode and adobeStatus fields.
		/// </summary>
		private static void ApplyCreativeCloudNotSignedInError(JObject resultsBody)
		{
			if (resultsBody == null || !AdobeUPIA.WasCreativeCloudNotSignedIn) {
				return;
			}

			resultsBody["succeeded"] = false;
			resultsBody["errorCode"] = "CREATIVE_CLOUD_NOT_SIGNED_IN";
			resultsBody["adobeStatus"] = AdobeUPIA.kCreativeCloudNotSignedInStatus;
		}

		/// <summary>
		/// A plugin counts as installed only when the host's plugin folder exists. A non-obsolete
		/// plugin then needs every native artifact present; an obsolete one needs any one. For
		/// example, with 2 of 3 present, a current plugin is not installed but an obsolete one is.
		/// Panel presence only overrides this when CanTrustPanelPresence is true, and it decides
		/// alone when there are no native artifacts.
		/// </summary>
		private static bool GetIsPluginInstalled(HostAppInstance instance)
		{
			bool isPluginInstalled = false;

			// First make sure the host app pluign folder exists
			if (instance.IsHostAppInstalled && Directory.Exists(Path.Combine(Path.GetDirectoryName(instance.PathToExe).ToLower(), instance.HostAppGroup.PluginFolder).ToLower())) {
				int artifactsToCheck = 0;	// Ignore folders, as they do not get tracked
				int checkedArtifacts = 0;
				bool hasCheckedUPIA = false;
				bool upiaInstalled = false;
				// Then make sure all artifacts are in place
				foreach (PluginArtifact artifact in instance.PluginArtifacts) {
					if (artifact.Destination == PluginArtifact.DestinationType.AdobeUPIA) {
						hasCheckedUPIA = true;
						if (AdobeUPIA.IsInstalled(
							instance.HostAppGroup.Type,
							artifact.BundleName,
							artifact.FormerBundleNames)) {
							// Set when any panel artifact reports installed, so one present bundle
							// is enough for the panel check.
							upiaInstalled = true;
						}
						continue;
					}

					artifactsToCheck++;
					bool exists = false;
					var destinationPath = GetArtifactDestination(artifact, instance);
					if (artifact.Type == PluginArtifact.FileSystemItemType.Folder) {
						exists = Directory.Exists(destinationPath);
					}
					else if (artifact.Type == PluginArtifact.FileSystemItemType.File) {
						exists = File.Exists(destinationPath);
					}

					if (exists) {
						checkedArtifacts++;
					}

				}

				if (artifactsToCheck > 0) {
					// Allow obsolete bundles to install the first available artifact! Consider updating manifest instead...

					isPluginInstalled = instance.IsPluginObsolete
						? checkedArtifacts > 0
						: checkedArtifacts == artifactsToCheck;

					if (isPluginInstalled && hasCheckedUPIA && AdobeUPIA.CanTrustPanelPresence()) {
						isPluginInstalled = upiaInstalled;
					}
				}
				else if (hasCheckedUPIA) {
					isPluginInstalled = upiaInstalled;
				}
			}

			return isPluginInstalled;
		}

		/// <summary>
		/// Removes each panel bundle once per host family across all hosts. Removals are
		/// de-duplicated by a case-insensitive "family|bundle" key, or "family|legacy base name"
		/// when there is no bundle name, so hosts sharing a bundle trigger a single removal. Hosts
		/// need not be installed.
		/// </summary>
		private void UninstallUPIAPanels()
		{
			var removed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			Logger.Instance.WriteLine("Uninstalling Adobe UPIA panels");
			foreach (HostAppGroup hostAppGroup in GetAllHostApps()) {
				foreach (HostAppInstance hostAppInstance in hostAppGroup.HostAppInstances) {
					foreach (PluginArtifact artifact in hostAppInstance.PluginArtifacts) {
						if (artifact.Destination != PluginArtifact.DestinationType.AdobeUPIA) {
							continue;
						}

						var appHostType = hostAppInstance.HostAppGroup.Type;
						var hostKey = AdobeUPIA.HostFamilyKey(appHostType) ?? "any";
						var removalKey = !string.IsNullOrEmpty(artifact.BundleName)
							? hostKey + "|" + artifact.BundleName
							: hostKey + "|" + GetLegacyCepBaseName(artifact);
						if (string.IsNullOrEmpty(removalKey) || !removed.Add(removalKey)) {
							continue;
						}
						Logger.Instance.WriteLine(
							"UPIA uninstall panel '{0}' (bundle '{1}')",
							artifact.Name,
							artifact.BundleName ?? string.Empty);
						AdobeUPIA.RemoveKnownPluginNames(
							appHostType,
							artifact.BundleName,
							artifact.FormerBundleNames);
						DeleteLegacyCepFolders(artifact);
					}
				}
			}
		}

		/// <summary>
		/// Decides whether an uninstall is worth attempting. A host that is not installed, or has
		/// no artifacts, gives false. The installed flag gives true. Otherwise any native artifact
		/// still on disk gives true, which catches partial installs; panel artifacts are not
		/// considered here.
		/// </summary>
		private static bool ShouldAttemptPluginUninstall(HostAppInstance instance)
		{
			if (instance == null || !instance.IsHostAppInstalled || instance.PluginArtifacts.Count == 0) {
				return false;
			}

			if (instance.IsPluginInstalled) {
				return true;
			}

			foreach (PluginArtifact artifact in instance.PluginArtifacts) {
				if (artifact.Destination == PluginArtifact.DestinationType.AdobeUPIA) {
					continue;
				}

				var destinationPath = GetArtifactDestination(artifact, instance);
				if (artifact.Type == PluginArtifact.FileSystemItemType.Folder && !string.IsNullOrEmpty(destinationPath)) {
					if (Directory.Exists(destinationPath)) {
						return true;
					}
				}
				else if (artifact.Type == PluginArtifact.FileSystemItemType.File && !string.IsNullOrEmpty(destinationPath)) {
					if (File.Exists(destinationPath)) {
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Resolves a folder under the shared program-files common directory. On a 64-bit OS the
		/// x86 common folder is used.
		/// </summary>
		internal static string GetAdobeCommonPanelsFolderPath(string adobePath)
		{
			return Path.Combine(
				Environment.Is64BitOperatingSystem
				? Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86)
				: Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles),
				adobePath);
		}

		/// <summary>
		/// Packaged artifacts sit at &lt;executable dir&gt;\Plug-ins\&lt;artifact name&gt;.
		/// </summary>
		private static string GetArtifactSourcePath(PluginArtifact artifact)
		{
			return Path.Combine(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), kPluginsFolder), artifact.Name);
		}

		/// <summary>
		/// Native plugin-folder artifacts go under the host's own directory, and become null when
		/// PathToExe has no directory. Panel-folder artifacts go to shared locations that do not
		/// depend on the host. Panel bundles map to their legacy CEP folder name. An unlisted
		/// destination type gives an empty string.
		/// </summary>
		private static string GetArtifactDestination(PluginArtifact artifact, HostAppInstance appInstance)
		{
			string installLocation = string.Empty;
			string hostAppFullPath = Path.GetDirectoryName(appInstance.PathToExe);
			string pluginFolder = appInstance.HostAppGroup.PluginFolder;

			switch (artifact.Destination) {
				case PluginArtifact.DestinationType.PluginFolder:
					installLocation = hostAppFullPath == null ? null :
						Path.Combine(hostAppFullPath, pluginFolder, artifact.Name);
					break;
				case PluginArtifact.DestinationType.AdobeCommonPanelsFolder:
					installLocation = Path.Combine(
						GetAdobeCommonPanelsFolderPath(Constants.PathVariables.AdobePanelFolder), artifact.Name);
					break;
				case PluginArtifact.DestinationType.AdobeCS6PanelsFolder:
					installLocation = Path.Combine(
						GetAdobeCommonPanelsFolderPath(Constants.PathVariables.AdobeCS6PanelFolder), artifact.Name);
					break;
				case PluginArtifact.DestinationType.AdobeUPIA:
					installLocation = Path.Combine(
						GetAdobeCommonPanelsFolderPath(Constants.PathVariables.AdobePanelFolder),
						GetLegacyCepBaseName(artifact));
					break;
				}

			return installLocation;
		}

		/// <summary>
		/// Uses the explicit legacy folder name when set, otherwise the artifact name without its
		/// extension: "panel.zxp" gives "panel".
		/// </summary>
		private static string GetLegacyCepBaseName(PluginArtifact artifact)
		{
			if (!string.IsNullOrEmpty(artifact.LegacyCepFolderName)) {
				return artifact.LegacyCepFolderName;
			}
			return Path.GetFileNameWithoutExtension(artifact.Name);
		}

		private static IEnumerable<string> GetLegacyCepFolderPaths(PluginArtifact artifact)
		{
			return AdobeUPIA.GetLegacyCepFolderPaths(GetLegacyCepBaseName(artifact));
		}

		private static bool LegacyCepFolderExists(PluginArtifact artifact)
		{
			return AdobeUPIA.LegacyCepFolderExists(GetLegacyCepBaseName(artifact));
		}

		/// <summary>
		/// Deletes each existing legacy CEP path through the installer process. Failures are logged
		/// only and never reach the caller's result.
		/// </summary>
		private void DeleteLegacyCepFolders(PluginArtifact artifact)
		{
			foreach (var legacyPath in GetLegacyCepFolderPaths(artifact)) {
				if (string.IsNullOrEmpty(legacyPath)) {
					continue;
				}
				if (Directory.Exists(legacyPath) || File.Exists(legacyPath)) {
					Logger.Instance.WriteLine("Deleting legacy CEP folder: '{0}'", legacyPath);
					if (!installerProcess.FileSystemDelete(legacyPath)) {
						Logger.Instance.WriteLine("Failed to delete legacy CEP folder: '{0}'", legacyPath);
					}
				}
			}
		}

		/// <summary>
		/// Counts other instances, compared by display name, that have the plugin installed, are
		/// not obsolete and own an artifact at the same destination. The inner break counts each
		/// instance at most once. Paths are compared with ordinal, case-sensitive equality.
		/// </summary>
		private int GetArtifactRefCount(PluginArtifact targetArtifact, HostAppInstance targetHostApp)
		{
			//Look at other installed plugin versions to see if they use the same artifacts (i.e. UXP page is the same in 2017 and 2018)
			var ret = 0;
			var allHostApps = GetAllHostApps();
			var targetPath = GetArtifactDestination(targetArtifact, targetHostApp);
			foreach (HostAppGroup hostAppGroup in allHostApps) {
				foreach (HostAppInstance hostAppInstance in hostAppGroup.HostAppInstances) {
					if (hostAppInstance.DisplayName != targetHostApp.DisplayName && hostAppInstance.IsPluginInstalled
						&& !hostAppInstance.IsPluginObsolete) {
						foreach (PluginArtifact artifact in hostAppInstance.PluginArtifacts) {
							var currPath = GetArtifactDestination(artifact, hostAppInstance);
							if (!string.IsNullOrEmpty(currPath) && targetPath == currPath) {
								// Found plugin artifact with the same destination path, lets increase ref count
								ret++;
								break;
							}
						}
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// True when another non-obsolete host references this UPIA bundle and still has
		/// its host-specific artifacts on disk.
		/// </summary>
		private bool OtherHostsNeedUPIABundle(PluginArtifact targetArtifact, HostAppInstance targetHostApp)
		{
			// Without a bundle name there is nothing to share, so no other host can need it.
			if (targetArtifact == null || string.IsNullOrEmpty(targetArtifact.BundleName)) {
				return false;
			}

			foreach (HostAppGroup hostAppGroup in GetAllHostApps()) {
				foreach (HostAppInstance hostAppInstance in hostAppGroup.HostAppInstances) {
					if (hostAppInstance.DisplayName == targetHostApp.DisplayName) {
						continue;
					}

					if (hostAppInstance.IsPluginObsolete) {
						continue;
					}

					if (!HostReferencesUPIABundle(hostAppInstance, targetArtifact.BundleName)) {
						continue;
					}

					// Only hosts that still have native files on disk keep the shared bundle; the
					// installed flag is not consulted.
					if (HasHostSpecificArtifactsOnDisk(hostAppInstance)) {
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Case-insensitive match against this host's panel artifacts only.
		/// </summary>
		private static bool HostReferencesUPIABundle(HostAppInstance instance, string bundleName)
		{
			foreach (PluginArtifact artifact in instance.PluginArtifacts) {
				if (artifact.Destination == PluginArtifact.DestinationType.AdobeUPIA
					&& string.Equals(artifact.BundleName, bundleName, StringComparison.OrdinalIgnoreCase)) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// True as soon as one native file or folder artifact exists at its destination; panel
		/// artifacts and empty paths are skipped.
		/// </summary>
		private static bool HasHostSpecificArtifactsOnDisk(HostAppInstance instance)
		{
			foreach (PluginArtifact artifact in instance.PluginArtifacts) {
				if (artifact.Destination == PluginArtifact.DestinationType.AdobeUPIA) {
					continue;
				}

				var destinationPath = GetArtifactDestination(artifact, instance);
				if (string.IsNullOrEmpty(destinationPath)) {
					continue;
				}

				if (artifact.Type == PluginArtifact.FileSystemItemType.Folder && Directory.Exists(destinationPath)) {
					return true;
				}

				if (artifact.Type == PluginArtifact.FileSystemItemType.File && File.Exists(destinationPath)) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// True only when the plugin is installed, the installed and packaged version strings are
		/// equal, and no panel artifact still needs work. A panel needs work when a legacy CEP
		/// folder exists while the current bundle is absent, or, when presence can be trusted, when
		/// the packaged bundle calls for an install or upgrade. A false result makes the install
		/// paths run again.
		/// </summary>
		private bool IsLatestPluginInstalled(HostAppInstance instance)
		{
			bool isLatestInstalled = false;
			if (instance.IsPluginInstalled) {
				isLatestInstalled = GetInstalledPluginVersion(instance) == GetPluginVersion(instance);
				if (isLatestInstalled) {
					bool canTrustPanelPresence = AdobeUPIA.CanTrustPanelPresence();
					foreach (PluginArtifact artifact in instance.PluginArtifacts) {
						if (artifact.Destination != PluginArtifact.DestinationType.AdobeUPIA) {
							continue;
						}

						var appHostType = instance.HostAppGroup.Type;
						var legacyPresent = !AdobeUPIA.IsCurrentBundleInstalled(appHostType, artifact.BundleName)
							&& LegacyCepFolderExists(artifact);
						bool needsPanelChange = false;
						if (canTrustPanelPresence) {
							var packagedVersion = AdobeUPIA.ExtensionBundleVersionFromZxp(GetArtifactSourcePath(artifact));
							needsPanelChange = AdobeUPIA.ShouldInstallOrUpgrade(
								appHostType,
								artifact.BundleName,
								artifact.FormerBundleNames,
								packagedVersion);
						}
						if (legacyPresent || needsPanelChange) {
							isLatestInstalled = false;
							break;
						}
					}
				}
			}

			return isLatestInstalled;
		}
	}
}

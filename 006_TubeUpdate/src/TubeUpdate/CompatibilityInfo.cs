/*
 * Decides whether the user settings file in a job directory needs migrating by reading its stored
 * version, falling back to the backup subfolder, and classifying it as Compatible, Incompatible,
 * Ignore or Unknown. The constructor stores the job name and directory, runs CheckSettingsState,
 * and then snapshots the version it found. VersionInitially therefore keeps the pre-update value,
 * while CheckSettingsState can be rerun after updates to refresh VersionCurrent and State.
 * Classification defers to UpdatePool.IsUpdateRequired. The nested description types pair the
 * config directory with a named job directory, and each checks that its directory exists.
 */
using System;
using System.IO;
using AuxiliaryFunctions.IO;
using JalbeNix.Serialization.Xml;
using System.Xml.Serialization;

namespace TubeUpdate
{
	class CompatibilityInfo
	{        

        public string DirectoryPath { get; private set; }

        public string DirectoryBackupPath
        {
            get
            {
                return Path.Combine(DirectoryPath, "backup");
            }
        }

        internal Version VersionCurrent { get; private set; }
		internal Version VersionInitially { get; private set; }

		internal SettingsCompatibilityState State { get; private set; }

		/// <summary>
		/// True for any job name other than the exact literal "DEFAULT_JOB", including null.
		/// </summary>
		internal bool LoadingArticle {
			get { return ("DEFAULT_JOB" != JobName); }
		}

		internal string JobName { get; private set; }

		/// <summary>
		/// JobToCheck is the directory that holds the settings, and jobName is only compared
		/// against "DEFAULT_JOB".
		/// </summary>
		internal CompatibilityInfo(string JobToCheck, string jobName)
		{
			JobName = jobName;

            DirectoryPath = JobToCheck;

			CheckSettingsState();

			// The clone keeps VersionInitially separate from VersionCurrent, which later
			// CheckSettingsState calls replace. Both stay null when no settings file exists.
			if (VersionCurrent != null) VersionInitially = (Version) VersionCurrent.Clone();
		}

        internal void CheckSettingsState()
        {
            // A missing settings file counts as Compatible and leaves VersionCurrent untouched.
            if (File.Exists(Path.Combine(DirectoryPath, Files.DefinitionUserSettingsFileName)))
            {
                // Stays Unknown only when the version is major 4 or above but still equals
                // ObjectVersion.Zero, that is, none of the read attempts succeeded.
                var state = SettingsCompatibilityState.Unknown;

                var version = GetSettingsVersion();                

                this.VersionCurrent = version.TypeAssemblyVersion;

                // Settings older than major 4, for example 3.9, are marked Ignore and never
                // compared against the update pool.
                if (this.IgnoreUpdate(VersionCurrent))
                {
                    state = SettingsCompatibilityState.Ignore;
                }
                else if(version != ObjectVersion.Zero)
                {                    
                    // Incompatible as soon as any registered update reports that it is required
                    // for this version.
                    if (UpdatePool.IsUpdateRequired(VersionCurrent))
                    {
                        state = SettingsCompatibilityState.Incompatible;
                    }
                    else
                    {
                        state = SettingsCompatibilityState.Compatible;
                    }
                }

                State = state;
            }
            else
            {
                State = SettingsCompatibilityState.Compatible;
            }
        }

        private bool IgnoreUpdate(Version version)
        {
            return (version.Major < 4);
        }

        /// <summary>
        /// Tries up to four reads in order: the object version from the main file, then from the
        /// backup, then the software version from the main file, then from the backup. Every
        /// exception is swallowed, and the software-version pair runs only if the first pair left
        /// Zero.
        /// </summary>
        private ObjectVersion GetSettingsVersion()
        {
            var version = ObjectVersion.Zero;

            try
            {
                version = CustomXmlDeserializer.GetObjectVersion(DirectoryPath, Files.DefinitionUserSettingsFileName);
            }
            catch
            {
                try
                {
                    version = CustomXmlDeserializer.GetObjectVersion(DirectoryBackupPath, Files.DefinitionUserSettingsFileName);
                }
                catch
                {
                }
            }

            if (version == ObjectVersion.Zero)
            {
                try
                {
                    version = CustomXmlDeserializer.GetSoftwareVersion(DirectoryPath, Files.DefinitionUserSettingsFileName);
                }
                catch
                {
                    try
                    {
                        version = CustomXmlDeserializer.GetSoftwareVersion(DirectoryBackupPath, Files.DefinitionUserSettingsFileName);
                    }
                    catch
                    {
                    }
                }
            }

            return version;
        }

		/// <summary>
		/// Builds descriptions for the config directory (Old) and for the named job under the jobs
		/// directory (New). Construction throws if either directory is missing.
		/// </summary>
		public class ArticleDescriptions
		{
			public ArticleDescriptions(string newJobName, bool loadingArticle)
			{
                var oldDirectory = Directories.PathConfig;
                var newDirectory = Path.Combine(Directories.PathJobs, newJobName);

				Old = new ArticleDescription(oldDirectory);
				New = new ArticleDescription(newDirectory);
			}

			public ArticleDescription Old { get; private set; }
			public ArticleDescription New { get; private set; }
		}

		public class ArticleDescription
		{
			/// <summary>
			/// Throws DirectoryNotFoundException with the path as its message, so an instance
			/// always refers to a directory that existed when it was built.
			/// </summary>
			public ArticleDescription(string jobDirectory)
			{
				if (Directory.Exists(jobDirectory))
				{
					DirectoryPath = jobDirectory;
				}
				else
				{
					throw new DirectoryNotFoundException(jobDirectory);
				}
			}

			public string DirectoryPath { get; private set; }

            public string DirectoryBackupPath
            {
                get
                {
                    return Path.Combine(DirectoryPath, "backup");
                }
            }
            
			/// <summary>
			/// Returns the last path segment; for example, a path ending in Jobs\A gives "A".
			/// </summary>
			public string Name
			{
				get
				{
					var di = new DirectoryInfo(DirectoryPath);
					return di.Name;
				}
			}
		}
	}
}

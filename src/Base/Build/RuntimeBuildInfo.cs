/*
 * Supplies build identity at runtime: the revision number and repository path, the version strings
 * built from them, and platform and graphics checks. Repo info is fetched once and cached. During
 * a build it comes from running svn info in the project directory; otherwise it is read from the
 * BuildRepoInfo text asset in Resources. SerializeRepoInfo writes the same two-line format that
 * the asset loader reads back, and RepoInfoAssetPath gives the project location of that asset.
 * Version is cached as well, and a console command prints it together with the repo path.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Base.Utils.GameConsole;
using UnityEngine;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;

namespace Base.Build
{
	public static class RuntimeBuildInfo
	{
		/// <summary>
		/// Revision stays -1 and Path stays null until a value is found; BuildRepoPath shows a null
		/// path as "&lt;Unknown&gt;".
		/// </summary>
		private class RepoInfo
		{
			public string Path;

			public int Revision = -1;
		}

		private const int BuildMajorNumber = 1;

		private const int BuildMinorNumber = 0;

		private static readonly string ResourcesDirectory = Path.Combine(Directory.GetCurrentDirectory(), "Assets/Resources");

		private static readonly string RepoInfoAssetName = "BuildRepoInfo";

		/// <summary>
		/// Built from the working directory at type initialization, so it ends in
		/// Assets/Resources/BuildRepoInfo.txt under whatever directory was current then.
		/// </summary>
		public static readonly string RepoInfoAssetPath = Path.ChangeExtension(Path.Combine(ResourcesDirectory, RepoInfoAssetName), ".txt");

		private static readonly string SubversionDirectory = Path.Combine(Directory.GetCurrentDirectory(), "Tools/Subversion");

		private static readonly string ProjectDirectory = Directory.GetCurrentDirectory();

		private static readonly string SvnCommand = Path.Combine(SubversionDirectory, "svn.exe");

		private static readonly string SvnCommandArguments = "info";

		private static readonly Regex RevisionLineRegex = new Regex("^Revision: (\\d+)$");

		private static readonly Regex RepoPathLineRegex = new Regex("^Relative URL: (.+)$");

		private static RepoInfo _repoInfo = null;

		private static bool? _runningFromInternalNetwork = null;

		private static bool _duringBuild = false;

		private static string _version;

		private static string _platform;

		public static string ProductName => Application.productName;
		/// <summary>
		/// True if during a build process
		/// </summary>
		public static bool DuringBuild
		{
			get
			{
				return _duringBuild;
			}
			// Set this before the first read of BuildRevisionNumber or BuildRepoPath, because the
			// source chosen on that read is cached for the rest of the process.
			set
			{
				_duringBuild = value;
			}
		}

		public static int BuildRevisionNumber
		{
			get
			{
				if (_repoInfo == null)
				{
					// Drops any cached Version so it is rebuilt from the revision that is about to
					// load.
					_version = null;
					_repoInfo = DuringBuild ? GetRepoInfoFromSubversion() : LoadRepoInfo();
				}

				return _repoInfo.Revision;
			}
		}

		public static string BuildRepoPath
		{
			get
			{
				if (_repoInfo == null)
				{
					_version = null;
					_repoInfo = DuringBuild ? GetRepoInfoFromSubversion() : LoadRepoInfo();
				}

				return _repoInfo.Path ?? "<Unknown>";
			}
		}

		public static bool IsRunningFromSnapshotInternalNetwork()
		{
			return false;
		}

		private static RepoInfo LoadRepoInfo()
		{
			// Expects the revision on the first line and the path on the second; a missing asset,
			// a non-numeric first line or a single line makes this throw.
			string[] repoInfoTextLines = Resources.Load<TextAsset>(RepoInfoAssetName).text.Split(new[] { '\n' });
			RepoInfo repoInfo = new RepoInfo
			{
				Revision = int.Parse(repoInfoTextLines[0]),
				Path = repoInfoTextLines[1]
			};

			return repoInfo;
		}

		public static string SerializeRepoInfo()
		{
			// Writes revision and path on separate lines in the order LoadRepoInfo parses them; an
			// unknown path is written as "<Unknown>".
			return $"{BuildRevisionNumber}\n{BuildRepoPath}";
		}

		private static RepoInfo GetRepoInfoFromSubversion()
		{
			RepoInfo repoInfo = new RepoInfo();

			try
			{
				Process process = new Process
				{
					StartInfo =
					{
						UseShellExecute = false,
						WindowStyle = ProcessWindowStyle.Hidden,
						CreateNoWindow = true,
						RedirectStandardOutput = true,
						FileName = SvnCommand,
						Arguments = SvnCommandArguments,
						WorkingDirectory = ProjectDirectory
					}
				};
				process.Start();

				// Output is read to the end before waiting, so the child cannot block on a full
				// output pipe; the wait is then capped at 10000 ms.
				string processOutput = process.StandardOutput.ReadToEnd();
				process.WaitForExit(10000);

				// Trim removes a trailing '\r' so the $-anchored regexes still match CRLF output;
				// only the first Revision and Relative URL lines count, e.g. "Revision: 1234"
				// gives 1234.
				foreach (string line in processOutput.Split(new[] { '\n' }).Select((string l) => l.Trim()))
				{
					if (repoInfo.Revision == -1)
					{
						Match revisionMatch = RevisionLineRegex.Match(line);
						if (revisionMatch.Success)
						{
							repoInfo.Revision = int.Parse(revisionMatch.Groups[1].Value);
						}
					}

					if (repoInfo.Path == null)
					{
						Match repoPathMatch = RepoPathLineRegex.Match(line);
						if (repoPathMatch.Success)
						{
							repoInfo.Path = repoPathMatch.Groups[1].Value;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				// Any failure, such as a missing svn.exe, is logged, and the partly filled info is
				// returned with -1 and null for anything not found.
				Debug.Log(ex);
			}

			return repoInfo;
		}

		public static string Version
		{
			get
			{
				if (_version == null)
				{
					// E.g. revision 1234 gives "1.0.1234", and an unknown revision gives "1.0.-1".
					_version = $"{BuildMajorNumber}.{BuildMinorNumber}.{BuildRevisionNumber}";
				}

				return _version;
			}
		}

		/// <summary>
		/// <see cref="Version"/> string formatted for Microsoft's assembly version property.
		/// <para>Major:Minor:Revision:SubRevision </para>
		/// </summary>
		public static string MicrosoftVersion
		{
			get
			{
				// The ushort casts wrap out-of-range values: a revision of 70000 becomes 4464, and
				// -1 becomes 65535.
				return $"{(ushort)BuildMajorNumber}.{(ushort)BuildMinorNumber}.{(ushort)BuildRevisionNumber}.0";
			}
		}

		public static string Platform
		{
			get
			{
				if (_platform == null)
				{
					_platform = "Unknown";

					// Checks run in this order and the first substring match wins; anything else
					// stays "Unknown", and the result is computed only once.
					if (SystemInfo.operatingSystem.ToLowerInvariant().Contains("windows"))
					{
						_platform = "Windows";
					}
					else if (SystemInfo.operatingSystem.ToLowerInvariant().Contains("linux"))
					{
						_platform = "Linux";
					}
					else if (SystemInfo.operatingSystem.ToLowerInvariant().Contains("mac"))
					{
						_platform = "Mac OSX";
					}
					else if (SystemInfo.operatingSystem.ToLowerInvariant().Contains("xbox"))
					{
						_platform = "Xbox";
					}
				}

				return _platform;
			}
		}

		/// <summary>
		/// Decided by the graphics device type, not by the operating system string that Platform
		/// uses.
		/// </summary>
		public static bool IsXbox => SystemInfo.graphicsDeviceType == GraphicsDeviceType.XboxOne || SystemInfo.graphicsDeviceType == GraphicsDeviceType.XboxOneD3D12;

		public static bool IsOpenGL => SystemInfo.graphicsDeviceVersion.Contains("OpenGL");

		public static bool IsDebugBuild => Debug.isDebugBuild;

		[ConsoleCommand(Command = "version", Description = "Shows the current build version")]
		public static void VersionCommand(IConsole console)
		{
			console.WriteLine(Version + ", " + BuildRepoPath);
		}
	}
}

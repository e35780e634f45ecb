/*
 * Creates a Jira issue on a background thread and then attaches files to it, reporting progress
 * through one event. CreateIssueAsync starts the thread once per instance. The thread creates the
 * issue first, because its id is needed to rename files. Files with a group name are packed into
 * one zip per group. Files without one are renamed and zipped only if they are too large. All
 * attachments are then uploaded from highest to lowest priority.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Base.Utils.Web;
using Ionic.Zip;

namespace Base.Utils.ReportIssueGui
{
	/// <summary>
	/// Single-use: _uploadThread is never cleared, so a second CreateIssueAsync call on the same
	/// instance throws.
	/// </summary>
	public class IssueUploader
	{
		/// <summary>
		/// One attachment. GroupName null means it is sent on its own; a shared name bundles it
		/// into "&lt;GroupName&gt;.zip".
		/// </summary>
		public struct UploadFile
		{
			public string Name;
			public string GroupName;
			public string ContentType;
			public byte[] Data;
			public bool SuffixIssueId;
			public int UploadPriority;
		}

		private Thread _uploadThread;

		/// <summary>
		/// 20 MiB (20 × 1024 × 1024). Only ungrouped files above this are zipped.
		/// </summary>
		private const long MaximumAttachmentSize = 20971520;

		/// <summary>
		/// Arguments are the message, the exception (null on success), whether the process has
		/// finished, and the issue id (set only on success). The event is raised on the upload
		/// thread, not the caller's.
		/// </summary>
		public event Action<string, Exception, bool, object> OnUploadStatusChanged;

		public void CreateIssueAsync(string auth, string project, string issueType, IDictionary<string, object> fields, IList<UploadFile> filesToUpload)
		{
			if (_uploadThread != null)
			{
				throw new InvalidOperationException("Upload already started");
			}
			_uploadThread = new Thread(delegate()
			{
				CreateIssueThread(auth, project, issueType, fields, filesToUpload);
			});
			_uploadThread.Start();
		}

		private void CreateIssueThread(string auth, string project, string issueType, IDictionary<string, object> fields, IList<UploadFile> filesToUpload)
		{
			try
			{
				JiraWebApi jiraWebApi = new JiraWebApi();
				// The handler is copied to a local before the null check, so an unsubscribe
				// between the check and the call cannot cause a null invocation.
				Action<string, Exception, bool, object> onUploadStatusChanged = this.OnUploadStatusChanged;
				if (onUploadStatusChanged != null)
				{
					onUploadStatusChanged("Creating ticket...", null, false, null);
				}
				String issueId = jiraWebApi.CreateIssue(auth, project, issueType, fields);
				if (filesToUpload != null)
				{
					IEnumerable<IGrouping<string, UploadFile>> groupedFiles =
						from f in filesToUpload
						group f by f.GroupName;
					
					var finalFilesToUpload = new List<UploadFile>();
					foreach (var g in groupedFiles)
					{
						// LINQ grouping accepts a null key, so all ungrouped files arrive together
						// in this one group.
						if (g.Key == null)
						{
							foreach (UploadFile uf in g)
							{
								var file = TagFileNameWithIssueIdIfNeeded(uf, issueId);
								file = ZipFileIfNeeded(file);
								finalFilesToUpload.Add(file);
							}
						}
						else
						{
							var createZipFileForGroup = this.CreateZipFileForGroup(g.Key, g.ToList(), issueId);
							finalFilesToUpload.Add(createZipFileForGroup);
							
						}
					}

					// OrderByDescending is stable, so files with equal priority keep their
					// grouping order.
					foreach (var uf in finalFilesToUpload.OrderByDescending(uf => uf.UploadPriority))
					{
						var onUploadStatusChanged2 = this.OnUploadStatusChanged;
						if (onUploadStatusChanged2 != null)
						{
							onUploadStatusChanged2("Uploading attachment: " + uf.Name + "...", null, false, null);
						}

						jiraWebApi.AttachFileToIssue(auth, issueId, uf.Name, uf.ContentType, uf.Data);
					}
				}
				Action<string, Exception, bool, object> onUploadStatusChanged3 = this.OnUploadStatusChanged;
				if (onUploadStatusChanged3 != null)
				{
					onUploadStatusChanged3("Upload complete", null, true, issueId);
				}
			}
			catch (Exception ex)
			{
				var issues = JiraWebApi.GetErrorsFromException(ex);
				var issueDesc = issues.Any() ? String.Join(" ", issues) : ex.Message;
				Action<string, Exception, bool, object> onUploadStatusChanged4 = this.OnUploadStatusChanged;
				if (onUploadStatusChanged4 != null)
				{
					onUploadStatusChanged4("Upload error: " + issueDesc, ex, true, null);
				}
			}
		}

		private UploadFile CreateZipFileForGroup(string groupName, List<UploadFile> files, string issueId)
		{
			MemoryStream memoryStream = new MemoryStream();
			using (ZipFile zipFile = new ZipFile(Encoding.UTF8))
			{
				foreach (UploadFile f in files)
				{
					zipFile.AddEntry(f.Name, f.Data);
				}

				zipFile.Save(memoryStream);
			}

			var file = new UploadFile()
			{
				Data = memoryStream.ToArray(),
				Name = groupName + ".zip",
				ContentType = "application/zip",
				SuffixIssueId = true,
				UploadPriority = (int) files.Average(f => f.UploadPriority)
			};
			// The zip is always tagged: group "Saves" with issue "ABC-12" becomes
			// "Saves_ABC-12.zip".
			file = TagFileNameWithIssueIdIfNeeded(file, issueId);
			return file;
		}

		private UploadFile TagFileNameWithIssueIdIfNeeded(UploadFile uf, string issueId)
		{
			if (uf.SuffixIssueId)
			{
				// Example: "log.txt" with "ABC-12" becomes "log_ABC-12.txt". Any directory part of
				// the name is dropped.
				uf.Name = Path.GetFileNameWithoutExtension(uf.Name) + "_" + issueId +  Path.GetExtension(uf.Name);
			}

			return uf;
		}

		private UploadFile ZipFileIfNeeded(UploadFile uf)
		{
			if (uf.Data.Length > MaximumAttachmentSize)
			{
				MemoryStream memoryStream = new MemoryStream();
				using (ZipFile zipFile = new ZipFile(Encoding.UTF8))
				{
					zipFile.AddEntry(uf.Name, uf.Data);
					zipFile.Save(memoryStream);
				}

				uf.Data = memoryStream.ToArray();
				// It runs after tagging, so the result is "log_ABC-12.txt.zip", and the entry
				// inside keeps the tagged name.
				uf.Name = uf.Name + ".zip";
				uf.ContentType = "application/zip";
			}

			return uf;
		}
	}
}

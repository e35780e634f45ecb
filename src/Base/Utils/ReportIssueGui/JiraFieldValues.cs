/*
 * Holds shared Jira login values and lookup lists used by the issue report GUI. The login can be
 * set through a console variable.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Base.Utils.GameConsole;
using UnityEngine;

namespace Base.Utils.ReportIssueGui
{
	public static class JiraFieldValues
	{
		[ConsoleVariable(Alias = "jira_login")]
		private static string _jiraAuth;
		
		/// <summary>
		/// Yields an empty string when no login has been set through the console variable.
		/// </summary>
		public static String JiraStudioAuth => string.IsNullOrEmpty(_jiraAuth) ? "" : _jiraAuth;

		/// <summary>
		/// Falls back to a fixed built-in Base64 credential when no login is set.
		/// </summary>
		public static String JiraCustomerAuth => string.IsNullOrEmpty(_jiraAuth) 
			? Convert.ToBase64String(Encoding.ASCII.GetBytes("reporter@studio.example:YOUR_API_TOKEN"))
			: _jiraAuth;

		/// <summary>
		/// Mutable static collections shared by all users, starting empty.
		/// </summary>
		public static List<String> Versions = new List<string>();

		public static Dictionary<String, String> Users = new Dictionary<String, String>();

		public static List<String> Components = new List<string>();

		public static List<String> Priorities = new List<string>();
	}
}

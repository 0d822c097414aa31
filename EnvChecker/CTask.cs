/*
 * Base for one environment check: a subclass sets waitText in its constructor, DoCheck fills
 * doneTitle, doneDetails and result, and downloadItems names installers to offer, with null
 * meaning none.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using EnvInfo;

namespace EnvChecker
{
    abstract class CTask
	{
		public enum CResult { success, failure, warning }

		public string waitText;
		public string doneTitle;
		public string doneDetails;
		public CResult result;

		private bool isNecessary;

		public bool displayed;

		public CTask(bool isNecessary)
		{
			this.isNecessary = isNecessary;
		}

		public abstract void DoCheck();

		protected void SetSuccessResult()
		{
			result = CResult.success;
		}

		/// <summary>
		/// Failure of an optional check is reported as a warning.
		/// </summary>
		protected void SetFailureResult()
		{
			result = isNecessary ? CResult.failure : CResult.warning;
		}

		protected object GetRegistryValue(RegistryHive hive, string key, string valueName)
		{
			return EnvInfoUtil.GetRegistryValue(hive, key, valueName);
		}

		public abstract List<DownloadItem> downloadItems { get; }
	}
}

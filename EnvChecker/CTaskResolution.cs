/*
 * Checks that the primary screen is at least 1024 by 768 and reports the measured size.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.ServiceProcess;

namespace EnvChecker
{
    class CTaskResolution : CTask
	{
		public CTaskResolution(bool isNecessary)
			: base(isNecessary)
		{
			waitText = "Checking the environment on your machine. Please wait...";
		}

		public override void DoCheck()
		{
			try
			{
				int resHor = Screen.PrimaryScreen.Bounds.Width;
				int resVert = Screen.PrimaryScreen.Bounds.Height;

				StringBuilder sb = new StringBuilder();
				sb.Append(string.Format("Your screen resolution is {0} x {1}. ", resHor, resVert));

				// Both sides must meet the minimum: 1280 x 720 fails because 720 is below 768, and
				// failure becomes a warning when the check is not necessary.
				if (resHor >= 1024 && resVert >= 768)
				{
					sb.Append("This is compatible with the EBI (Min. 1024 x 768).");
					SetSuccessResult();
				}
				else
				{
					sb.Append("EBI pages are best viewed in 1024 x 768 screen resolution.");
					SetFailureResult();
				}

				doneTitle = sb.ToString();
			}
			catch (Exception exc)
			{
				doneTitle = exc.Message;
				SetFailureResult();
			}

		}

        public override System.Collections.Generic.List<DownloadItem> downloadItems
        {
            // Null: this check offers no download.
            get { return null; }
        }
    }
}

/*
 * Connects to a vault and shows its search dialog by listing ordered step methods and letting the
 * base module's Run execute them.
 */
using epdmconnector.ModulesCommon;
using SW.Common;
using SW.Common.Attributes;
using System;
using epdmconnector;

namespace search
{
	public class SearchModule : SWPDMModule
	{

		[STAThread]
		static void Main(string[] args)
		{
			new SearchModule().Run(args);
		}

		public override string LoggerComponent { get { return "search"; } }
		public override string ModuleName { get { return "Search"; } }

		public override void Run(string[] args)
		{
			// Order matters: the search dialog step uses the vault connection made by the step
			// before it.
			Steps = new Action[]
			{
				ConnectingVault,
				OpenSearchDialog,
				Done,
			};
			base.Run(args);
		}

		[Step("ConnectingVault", true)]
		public void ConnectingVault()
		{
			ConnectToVault("");
		}
		[Step("OpenSearchDialog", true)]
		public void OpenSearchDialog()
		{
			epdm.ShowSearchDialog(epdm.Hwnd);
		}

		[Step("Done", true)]
		public void Done()
		{
		}
	}
}

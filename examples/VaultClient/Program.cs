// Example vault client: does the vault's part only. It loads the add-in, lists the menu commands the
// add-in registers and runs one of them (1 settings, 2 open, 3 edit) on a file of the vault.
using System;
using EPDM.Interop.epdm;
using swpdm_addin;

namespace VaultClient
{
    public static class Program
    {
        private class CommandManager : IEdmCmdMgr5
        {
            public void AddCmd(int lCmdID, string bsMenuString, int lEdmMenuFlags)
            {
                Console.WriteLine($"command {lCmdID}: \"{bsMenuString}\" (flags {lEdmMenuFlags})");
            }
        }

        // Usage: VaultClient <vault name> [<command id> <file path in the vault>]
        public static int Main(string[] args)
        {
            var vault = new EdmVault5Class();
            vault.LoginAuto(args[0], 0);
            var addIn = new SWPDMAddIn();
            var info = new EdmAddInInfo();
            addIn.GetAddInInfo(ref info, vault, new CommandManager());
            if (args.Length < 3)
            {
                return 0;
            }

            var file = vault.GetFileFromPath(args[2], out var folder);
            var command = new EdmCmd { mpoVault = vault, meCmdType = EdmCmdType.EdmCmd_Menu, mlCmdID = int.Parse(args[1]) };
            var data = new[] { new EdmCmdData { mlObjectID1 = file?.ID ?? 0 } };
            try
            {
                addIn.OnCmd(ref command, ref data);
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine($"OnCmd cannot run here: {e.Message}");
                return 1;
            }
        }
    }
}

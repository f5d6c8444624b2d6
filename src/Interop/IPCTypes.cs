/*
 * Declares the command kinds and a WCF service contract through which a command reaches a service
 * as one string passed to ExecuteCommand.
 */
using System.ServiceModel;

namespace SettingsConfiguration.Interop
{
    public enum CommandType
    {
        Separator = -2,
        Unknown = -1,
        ShredSelected = 0,
        ShredderOptionsMenu = 1,
        AddToShredder = 2, 
        AddToShredderMini = 3,
        FreeDiskSpaceToShredderMenu = 4,
        RecycledBinShredder = 5,
        UndeleterShredder = 6,
        SearchForDeletedFilesMenu = 7,
        /// <summary>
        /// Values from 1000 up stand apart from the menu entries numbered 0 to 7.
        /// </summary>
        FreeDiskSpaceToShredderDisk = 1000,
        SearchForDeletedFiles = 2000,
        EntireDiskSpaceToShredderDisk = 2001,
    }

    public interface IShredderCommand
    {
        CommandType Command { get; set; }

        string[] Items { get; set; }

        string test { get; set; }
    }


    [ServiceContract]
    public interface IShredderCommandService
    {
        [OperationContract]
        void ExecuteCommand(string file);
    }
}

namespace PrinoVex.Recovery.NTFSPartition
{
    /// <summary>
    /// The partition chosen in the drive list, with the device that holds it and the chosen
    /// recovery mode (Message.WITHOUTDEL, WITHDEL or FORMAT).
    /// </summary>
    public class Drive : DriveInformation
    {
        public string Device;
        public string Mode;
    }
}

using System.Linq;

namespace DraveBex.Models
{
    /// <summary>
    /// Sent back from teh MOM function when autodetection is enabled
    /// </summary>
    public enum MatOrMediaDetectionStatus
    {
        DetectingMat,      // start detect mat as strting the MOM no artifacts
        DetectingMedia,     // start detect media as strting the MOM no artifacts
        MatNotDetected,    // recieved release from the MOM - also has mat artifacts
        MediaNotDetected,  // recieved release from the MOM - also has media artifacts
        MatDetected,      // received mat feed notification,  
        MediaDetected    // received media feed notification,
    }
}

/*
 * Delegate for progress events and an argument class that carries no data beyond EventArgs.
 */
namespace JalvaRel.Management
{
     public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
}

namespace JalvaRel.Management
{
     /// <summary>
     /// Arguments of ProgressEventHandler.
     /// </summary>
     public class ProgressEventArgs : System.EventArgs
     {
     }
}

namespace JalvaRel.Management
{
     /// <summary>
     /// Signature for progress notifications.
     /// </summary>
     public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
}

/*
 * Abstraction that runs an action on the application's main thread.
 */
using System;

namespace JalvaRel.Management
{
     public interface ILocalDispatcher
     {
          void InvokeInMainThread(Action action);
     }
}

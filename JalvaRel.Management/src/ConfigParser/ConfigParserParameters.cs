/*
 * Fiber-optic roles and a holder for values taken from a parsed device config, plus the savetime
 * of the record they came from.
 */
using System;
using System.Linq;

namespace JalvaRel.Management.ConfigParser
{
     public enum FiberOpticMode
     {
          None = 0,
          Master = 1,
          Slave = 2
     }

     /// <summary>
     /// Stores some attributes from Device settings
     /// </summary>
     public class ConfigParserParameters
     {
          public FiberOpticMode FiberOpticMode
          {
               get;
               set;
          }

          /// <summary>
          /// ConfigParserManager.Get sets this and later uses it as the lower bound when fetching
          /// newer records.
          /// </summary>
          public DateTime Time
          {
               get;
               set;
          }
     }
}

/*
 * Combines a list of ServiceLight entries, one ServiceQuestion and one ServiceConfig into a single
 * object.
 */
using System.Collections.Generic;

namespace TVCompetition.ViewModels
{
    public class ServiceLoopData
    {
        public List<ServiceLight> ServiceLights { get; set; }
        public ServiceQuestion ServiceQuestion { get; set; }
        public ServiceConfig ServiceConfig { get; set; }
    }
}

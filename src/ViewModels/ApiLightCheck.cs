/*
 * Wraps a list of per-user light entries of type ApiLightUsersServer.
 */
using System.Collections.Generic;

namespace TVCompetition.ViewModels
{
    public class ApiLightCheck
    {
        public List<ApiLightUsersServer> ApiLight { get; set; }
    }
}

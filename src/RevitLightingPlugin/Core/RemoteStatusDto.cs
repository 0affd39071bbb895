/*
 * String-only data holder for a remote status reply, with snake_case property names; each hash
 * list is a single string with no parsing here.
 */
namespace RevitLightingPlugin.Core
{
    public class RemoteStatusDto
    {
        public string status { get; set; }
        public string message { get; set; }
        public string blocked_email_hashes { get; set; }
        public string blocked_machine_hashes { get; set; }
        public string access_mode { get; set; }
        public string allowed_email_hashes { get; set; }
    }
}

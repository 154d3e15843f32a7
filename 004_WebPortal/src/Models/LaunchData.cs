/*
 * Defines the request and response shapes for application launch, server selection, two-factor
 * status, session sharing and file upload. LaunchData and RemoteAppLaunchData carry Newtonsoft
 * JsonProperty attributes that fix their camelCase JSON names; in particular, Id is written as
 * remoteAppId. The other classes use their property names as they stand.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace WebPortal.Models
{
    public class LaunchData
    {
        [Newtonsoft.Json.JsonProperty("targetServerUrl")]
        public string TargetServerUrl { get; set; }

        [Newtonsoft.Json.JsonProperty("connectionString")]
        public string ConnectionString { get; set; }
    }

    public class LaunchRequest
    {
        public string SectionName { get; set; }
        public string ApplicationName { get; set; }
        public string AccessMode { get; set; }
        public bool DoesLaunchAllApplications { get; set; } = false;
    }

    public class RemoteAppLaunchData
    {
        [Newtonsoft.Json.JsonProperty("remoteAppId")]
        public string Id { get; set; } = "";

        [Newtonsoft.Json.JsonProperty("remoteAppUrl")]
        public string RemoteAppUrl { get; set; }
    }

    public class SelectRequest
    {
        public string Domain { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
    }

    public class SessionShareInfo
    {
        public Guid SecuredSessionId { get; set; }
        public string TargetDirectory { get; set; }
        public uint SessionId { get; set; }
    }

    public class TwoFaStatusRequest
    {
        public string Domain { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string Code { get; set; }
    }

    public class UploadRequest
    {
        public Guid SecureSessionId { get; set; }
        public Microsoft.AspNetCore.Http.IFormFile File { get; set; }
    }
}

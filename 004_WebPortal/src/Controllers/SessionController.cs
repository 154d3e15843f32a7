/*
 * Lets a phone upload one file at a time straight into the Desktop folder of a user signed in to a
 * Windows remote session. A local caller first posts a session id to GenerateSecureId. That action
 * impersonates the session user, resolves and creates their Desktop folder, and stores the result
 * in a static cache under a fresh Guid for 30 minutes. GenerateQRCode, also local only, looks that
 * Guid up, checks that the session user can write to the folder, and renders a public ShareFile
 * URL carrying the Guid as a QR image. The phone opens that page, and the ShareFile POST writes
 * the file under the session user's token without overwriting anything, so GenerateSecureId must
 * run before either of the other two steps can succeed.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using WebPortal.Common;
using WebPortal.Common.Authentication.Providers.Qr;
using WebPortal.Common.Cache;
using WebPortal.Common.Helpers;
using AppControlIni = Api.AppControlIni;
using WebPortal.Common.Settings;
using WebPortal.Filters;
using WebPortal.Helpers;
using WebPortal.Models;
using WebPortal.Services;
using WebPortal.ViewModels;

namespace WebPortal.Controllers
{
    [Route("Session")]
    public class SessionController : Controller
    {
        private readonly ILogger<SessionController> logger;
        /// <summary>
        /// Static so that entries survive across requests, since a new controller instance serves
        /// each request. GenerateSecureId adds entries, and the ShareFile POST and GenerateQRCode
        /// only read them. Nothing in this controller removes an entry after use, so one id keeps
        /// admitting uploads until its lifetime ends.
        /// </summary>
        private static readonly Cache<Guid, SessionShareInfo> sessionShareInfoCache = new();
        public DefaultQrCodeProvider QrCodeProvider = new DefaultQrCodeProvider();
        private readonly IWebPortalUrlService webPortalUrlService;

        public SessionController(ILogger<SessionController> logger, IWebPortalUrlService webPortalUrlService)
        {
            this.logger = logger;
            this.webPortalUrlService = webPortalUrlService;
        }

        /// <summary>
        /// Creates a new AppControlIni on every call, so each action reads the current setting.
        /// When the section lookup or the key yields null, the fallback "yes" leaves the feature
        /// enabled. The comparison is ordinal and case-sensitive, so a value such as "Yes" or "no"
        /// turns the feature off.
        /// </summary>
        private static bool IsPhoneToRdpEnabled()
        {
            var iniFile = new AppControlIni();
            return "yes".Equals(iniFile.Data["Security"]?["enablephonetordp"] ?? "yes");
        }

        // GET: Displays the file upload page
        [HttpGet("ShareFile")]
        [AllowAnonymous]
        public IActionResult ShareFile([FromQuery] Guid secureSessionId)
        {
            // Layout = new() supplies the portal settings that the theme check below reads.
            var viewModel = new ShareFileViewModel
            {
                Layout = new(),
                SecureSessionId = secureSessionId
            };

            // These pages only exist for the "Creative" theme; any other theme redirects to
            // Home/Error with an error code instead of rendering a view.
            if (!"Creative".Equals(viewModel.Layout.WebPortalSettings.Theme))
            {
                logger.LogError("Failed to display ShareFile view because Web portal theme is {Theme}",
                    viewModel.Layout.WebPortalSettings.Theme);
                return RedirectToAction(actionName: nameof(HomeController.Error), controllerName: "Home", routeValues: new { errorCode = (int)ErrorCode.ANOTHER_THEME_IS_CURRENTLY_USED_BY_THE_WEB_PORTAL });
            }

            if (!IsPhoneToRdpEnabled())
            {
                logger.LogDebug("Phone To RDP feature is disabled.");
                ViewBag.ErrorMessage = "This feature is disabled. Please contact your administrator.";
                return View(viewModel);
            }

            var remoteIp = this.HttpContext.Connection.RemoteIpAddress;
            logger.LogDebug("Received ShareFile request from IP {IpAddress}", remoteIp);

            // A missing or unparseable query value binds as Guid.Empty. A non-empty id is not
            // looked up in the cache here; whether it is still live is only checked when the form
            // is posted.
            if (secureSessionId == Guid.Empty)
            {
                logger.LogWarning("Received empty request to ShareFile from IP {IpAddress}", remoteIp);
                ViewBag.ErrorMessage = "An error occurred while looking for the remote session. Please try again.";
                return View(viewModel);
            }

            return View("ShareFile", viewModel);
        }


        // POST: Uploads files
        [HttpPost("ShareFile")]
        [ValidateAntiForgeryToken]
        [AllowAnonymous]
        public async Task<IActionResult> ShareFile([FromForm] UploadRequest request)
        {
            // Built before the try so that every exit path, including the catch blocks, renders
            // the same page with the posted id kept for a retry.
            var viewModel = new ShareFileViewModel
            {
                Layout = new(),
                SecureSessionId = request?.SecureSessionId ?? Guid.Empty
            };

            try
            {
                if (!IsPhoneToRdpEnabled())
                {
                    logger.LogDebug("Phone To RDP feature is disabled.");
                    ViewBag.ErrorMessage = "This feature is disabled. Please contact your administrator.";
                    return View(viewModel);
                }

                // Check if the request is null or malformed
                if (request == null)
                {
                    logger.LogError("Received null request to ShareFile POST");
                    ViewBag.ErrorMessage = "An error occurred while reading the request. Please try again.";
                    return View(viewModel);
                }

                Guid secureSessionId = request.SecureSessionId;
                IFormFile? file = request.File;

                if (secureSessionId == Guid.Empty)
                {
                    logger.LogWarning("Received empty secureSessionId in ShareFile POST request.");
                    ViewBag.ErrorMessage = "An error occurred while looking for the remote session. Please try again.";
                    return View(viewModel);
                }

                // Knowing a live id is what admits an anonymous upload. The cached entry supplies
                // both the Windows session number and the target folder, so none of these come
                // from the form.
                if (!sessionShareInfoCache.TryGet(secureSessionId, out var sessionShareInfo))
                {
                    logger.LogInformation(
                        "ShareFile upload rejected: unknown or expired secure session id, from IP {IpAddress}",
                        HttpContext.Connection.RemoteIpAddress);
                    ViewBag.ErrorMessage = "Invalid session identifier.";
                    return View("ShareFile", viewModel);
                }

                // Validate the uploaded file
                if (file == null || file.Length == 0)
                {
                    logger.LogWarning("No file selected for upload in session {SessionId}", sessionShareInfo.SessionId);
                    ViewBag.ErrorMessage = "No file selected. Please select a file to upload.";
                    return View(viewModel);
                }

                // The name is sanitized first so that the extension check, the MIME check and the
                // saved file all use the same name.
                var sanitizedFileName = UploadedFileHelper.SanitizeFileName(file.FileName);

                if (!UploadedFileHelper.IsAllowedExtension(sanitizedFileName))
                {
                    logger.LogWarning("File upload rejected due to disallowed extension: {FileName}", file.FileName);
                    ViewBag.ErrorMessage = "Unauthorized file extension provided. Allowed file extensions are: " +
                                           string.Join(", ", UploadedFileHelper.AllowedExtensions);
                    return View(viewModel);
                }

                // ContentType is the type the client declared for the part. It must appear in the
                // allowed list in addition to the extension passing its own check.
                if (!UploadedFileHelper.AllowedFileTypes.Contains(file.ContentType))
                {
                    logger.LogWarning("File upload rejected due to disallowed MIME type: {ContentType}",
                        file.ContentType);
                    ViewBag.ErrorMessage = "Unauthorized MIME type provided. Allowed MIME types are: " +
                                           string.Join(", ", UploadedFileHelper.AllowedFileTypes);
                    return View(viewModel);
                }

                // The size limit is inclusive: a file of exactly MaxFileSize bytes is accepted.
                if (file.Length > UploadedFileHelper.MaxFileSize)
                {
                    logger.LogWarning("File upload rejected: size {Size} exceeds maximum {MaxSize}", file.Length,
                        UploadedFileHelper.MaxFileSize);
                    ViewBag.ErrorMessage =
                        $"File is too large (maximum {UploadedFileHelper.MaxFileSizeInMegabytes} MB).";
                    return View("ShareFile", viewModel);
                }

                // The folder was resolved when the id was generated, so it is checked again in
                // case it has been removed or the entry was stored without one.
                if (string.IsNullOrWhiteSpace(sessionShareInfo.TargetDirectory))
                {
                    logger.LogWarning("Invalid target directory for session {SessionId}", sessionShareInfo.SessionId);
                    ViewBag.ErrorMessage = "Unable to access the directory.";
                    return View("ShareFile", viewModel);
                }

                if (!Directory.Exists(sessionShareInfo.TargetDirectory))
                {
                    logger.LogWarning("Destination directory does not exist: {Directory}",
                        sessionShareInfo.TargetDirectory);
                    ViewBag.ErrorMessage = "Destination directory does not exist.";
                    return View("ShareFile", viewModel);
                }

                // Save the file to a custom directory
                var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(sanitizedFileName);
                // Splitting the name lets the loop insert a counter: "photo.jpg" becomes "photo"
                // and ".jpg", giving candidates "photo (1).jpg", "photo (2).jpg", and so on.
                var extension = Path.GetExtension(sanitizedFileName);
                var sessionId = sessionShareInfo.SessionId;

                // The token handle obtained here must be closed; the finally below does that. On
                // failure nothing was obtained, so this path returns without cleanup.
                if (!NativeMethods.WTSQueryUserToken(sessionId, out IntPtr token))
                {
                    int lastError = Marshal.GetLastWin32Error();
                    logger.LogError(
                        "WTSQueryUserToken failed for session {SessionId}: error code 0x{ErrorCode:X8}",
                        sessionId, lastError);
                    ViewBag.ErrorMessage = "Failed to retrieve the remote session information.";
                    return View("ShareFile", viewModel);
                }

                string? filePath = null;
                WindowsIdentity? tokenIdentity = null;
                try
                {
                    // The identity is built from the token so its AccessToken can drive
                    // RunImpersonatedAsync and its Name can appear in the audit log.
                    tokenIdentity = new WindowsIdentity(token);
                    logger.LogInformation(
                        "AUDIT: Session impersonation initiated - SessionId={SessionId}, TargetUser={User}, Caller={Caller}, Purpose=FileUpload",
                        sessionId, tokenIdentity.Name, WindowsIdentity.GetCurrent().Name);

                    // RunImpersonatedAsync scopes the impersonation to the async continuation chain
                    // (including any reissued threads), so reverting happens automatically when the
                    // delegate completes, even across thread-pool resumptions.
                    await WindowsIdentity.RunImpersonatedAsync(tokenIdentity.AccessToken, async () =>
                    {
                        // Create the target file atomically with CreateNew so an existing file of the
                        // same name is never overwritten. A suffix is added until a free name is found.
                        FileStream? fileStream = null;
                        // Counter 0 tries the plain sanitized name. Each collision raises it by
                        // one; for example, if "photo.jpg" and "photo (1).jpg" both exist, the
                        // file is written as "photo (2).jpg". The loop has no upper bound.
                        var counter = 0;
                        while (fileStream == null)
                        {
                            var candidateName = counter == 0
                                ? sanitizedFileName
                                : UploadedFileHelper.SanitizeFileName(
                                    $"{fileNameWithoutExtension} ({counter}){extension}");
                            var candidatePath = Path.Combine(sessionShareInfo.TargetDirectory, candidateName);

                            // The exception filter only retries when the path now exists. Any
                            // other IOException leaves the loop and reaches the outer catch.
                            // UnauthorizedAccessException is not an IOException, so it also
                            // leaves, and the outer catch reports it as a permission error.
                            try
                            {
                                // CreateNew is atomic: it fails with FileAlreadyExists instead of overwriting.
                                fileStream = new FileStream(candidatePath, FileMode.CreateNew, FileAccess.Write,
                                    FileShare.None);
                                // filePath is captured by the lambda so that the outer method can
                                // log it after the await.
                                filePath = candidatePath;
                            }
                            catch (IOException) when (System.IO.File.Exists(candidatePath))
                            {
                                // The file already exists: retry with the next suffix.
                                counter++;
                            }
                        }

                        logger.LogDebug("Creating uploaded file at path: {FilePath}", filePath);

                        try
                        {
                            // The using closes the stream before the catch runs. The handle was
                            // opened with FileShare.None, so the delete below could not succeed
                            // while it stayed open.
                            using (fileStream)
                            {
                                await file.CopyToAsync(fileStream);
                            }
                        }
                        catch
                        {
                            // Don't leave a truncated/corrupt file behind if the copy fails.
                            try
                            {
                                // This runs inside the impersonated delegate, so the partial file
                                // is removed with the session user's rights.
                                System.IO.File.Delete(filePath);
                            }
                            catch (Exception deleteEx)
                            {
                                logger.LogWarning(deleteEx, "Failed to remove partial upload at {FilePath}", filePath);
                            }

                            // Rethrowing lets the finally below release the token, after which the
                            // outer catch blocks choose the message shown to the user.
                            throw;
                        }

                        logger.LogInformation(
                            "AUDIT: File upload completed - SessionId={SessionId}, FilePath={FilePath}, User={User}",
                            sessionId, filePath, WindowsIdentity.GetCurrent().Name);
                    });
                }
                finally
                {
                    // Runs whether the upload succeeded or threw, so neither the token handle nor
                    // the identity outlives the request.
                    NativeMethods.CloseHandle(token);
                    tokenIdentity?.Dispose();
                }

                logger.LogInformation("File uploaded successfully: {FilePath}", filePath);
                // The success text goes through the same ViewBag key the view uses for errors.
                ViewBag.ErrorMessage = "File shared successfully!";
                return View("ShareFile", viewModel);
            }
            catch (UnauthorizedAccessException ex)
            {
                logger.LogWarning(ex, "Access denied when writing to target directory");
                ViewBag.ErrorMessage = "You do not have permission to upload to this location.";
                return View("ShareFile", viewModel);
            }
            catch (IOException ex)
            {
                // Receives any IOException not absorbed by the retry filter, such as a failed
                // copy, whatever its actual cause; the message shown to the user only suggests a
                // full disk or a lock.
                logger.LogWarning(ex, "IO error during file upload - disk may be full or file is locked");
                ViewBag.ErrorMessage = "Disk space may be full or file is locked by another process.";
                return View("ShareFile", viewModel);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Unexpected error while sharing file.");
                ViewBag.ErrorMessage = "An unexpected error occurred while uploading the file.";
                return View("ShareFile", viewModel);
            }
        }

        /// <summary>
        /// Returns status codes with small JSON bodies instead of views, because its caller is a
        /// program rather than a browser. TargetDirectory and SecuredSessionId in the posted body
        /// are overwritten before the object is cached.
        /// </summary>
        [HttpPost("GenerateSecureId")]
        [AllowAnonymous]
        [LocalhostOnly]
        public IActionResult GenerateSecureId([FromBody] SessionShareInfo request)
        {
            // Unlike the page actions, a disabled feature here is reported as 403 so the caller
            // can tell it apart from a bad request.
            if (!IsPhoneToRdpEnabled())
            {
                logger.LogDebug("Phone To RDP feature is disabled.");
                return StatusCode(403, new { error = "Feature is disabled." });
            }

            var remoteIp = this.HttpContext.Connection.RemoteIpAddress;

            if (request == null)
            {
                logger.LogWarning("Received null request to GenerateSecureId from IP {IpAddress}", remoteIp);
                return BadRequest(new { error = "Invalid request." });
            }

            var sessionId = request.SessionId;

            // Rejects session id zero and anything below it before any token is requested.
            if (sessionId <= 0)
            {
                logger.LogWarning("Invalid request to GenerateGuid from IP {IpAddress}: sessionId={SessionId}", remoteIp,
                    sessionId);
                return BadRequest(new { error = "Invalid session ID." });
            }

            if (!NativeMethods.WTSQueryUserToken(sessionId, out IntPtr token))
            {
                int lastError = Marshal.GetLastWin32Error();
                logger.LogError(
                    "WTSQueryUserToken failed for session {SessionId}: error code 0x{ErrorCode:X8}",
                    sessionId, lastError);
                return StatusCode(500, new { error = "Error while accessing the session." });
            }

            // Resolve the target session's accessible desktop directory while impersonating
            // the session user. This ensures Environment.GetFolderPath returns the correct
            // per-user desktop path (e.g. C:\Users\<user>\Desktop) instead of the service account's.
            string desktopPath;
            WindowsIdentity? tokenIdentity = null;
            try
            {
                tokenIdentity = new WindowsIdentity(token);
                logger.LogInformation(
                    "AUDIT: Session impersonation initiated - SessionId={SessionId}, TargetUser={User}, Caller={Caller}, Purpose=GenerateSecureId",
                    sessionId, tokenIdentity.Name, WindowsIdentity.GetCurrent().Name);

                // Impersonation here is applied manually to the current thread. The block has no
                // await, so ImpersonateLoggedOnUser and RevertToSelf run on the same thread;
                // adding an await between them would break that pairing.
                if (!NativeMethods.ImpersonateLoggedOnUser(token))
                {
                    int lastError = Marshal.GetLastWin32Error();
                    logger.LogError(
                        "ImpersonateLoggedOnUser failed for session {SessionId}: error code 0x{ErrorCode:X8}",
                        sessionId, lastError);
                    // Returning from inside the outer try still runs its finally, so the token is
                    // closed. RevertToSelf is not needed because impersonation never started.
                    return StatusCode(500, new { error = "Error while accessing the session." });
                }

                try
                {
                    // Resolved while impersonating so that the Desktop path belongs to the session
                    // user. CreateDirectory does nothing when the folder already exists.
                    desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    Directory.CreateDirectory(desktopPath);
                    logger.LogInformation(
                        "AUDIT: Target directory resolved and created - SessionId={SessionId}, Directory={Directory}, User={User}",
                        sessionId, desktopPath, WindowsIdentity.GetCurrent().Name);
                }
                finally
                {
                    // Reverting in this inner finally means that any exception from resolving the
                    // folder is logged by the outer catch under the service identity.
                    NativeMethods.RevertToSelf();
                    logger.LogDebug("AUDIT: Reverted to original identity after impersonation - SessionId={SessionId}", sessionId);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error while resolving target directory for session {SessionId}", sessionId);
                return StatusCode(500, new { error = "Error while accessing the session." });
            }
            finally
            {
                NativeMethods.CloseHandle(token);
                tokenIdentity?.Dispose();
            }

            // desktopPath is definitely set here because every other path through the block above
            // returns.
            request.TargetDirectory = desktopPath;
            var securedId = Guid.NewGuid();
            request.SecuredSessionId = securedId;

            // The lifetime is given in seconds: 30 minutes is 1800. The response body carries only
            // the new Guid.
            sessionShareInfoCache.Add(securedId, request, (int)TimeSpan.FromMinutes(30).TotalSeconds);
            logger.LogInformation("Secure Session Id generated for session {SessionId} from IP {IpAddress}", sessionId,
                remoteIp);
            return Ok(securedId);
        }


        /// <summary>
        /// Localhost-only page that turns a secure id into a QR code. It first confirms, as the
        /// session user, that the stored folder is writable, so that a phone is not sent to a form
        /// that would fail on upload.
        /// </summary>
        [HttpGet("GenerateQRCode")]
        [AllowAnonymous]
        [LocalhostOnly]
        public IActionResult GenerateQRCode([FromQuery] Guid ssid)
        {
            var viewModel = new GenerateQRCodeViewModel
            {
                Layout = new()
            };

            // Same theme gate as the ShareFile page, with the same redirect.
            if (!"Creative".Equals(viewModel.Layout.WebPortalSettings.Theme))
            {
                logger.LogError("Failed to display ShareFile view because Web portal theme is {Theme}",
                    viewModel.Layout.WebPortalSettings.Theme);
                return RedirectToAction(actionName: nameof(HomeController.Error), controllerName: "Home", routeValues: new { errorCode = (int)ErrorCode.ANOTHER_THEME_IS_CURRENTLY_USED_BY_THE_WEB_PORTAL });
            }

            if (!IsPhoneToRdpEnabled())
            {
                logger.LogDebug("Phone To RDP feature is disabled.");
                ViewBag.ErrorMessage = "Phone to RDP feature is disabled.";
                return View(viewModel);
            }

            if (ssid == Guid.Empty)
            {
                logger.LogWarning("Invalid Secure Session ID: {secureSessionId}", ssid);

                ViewBag.ErrorMessage = "An error occurred while looking for the remote session. Please try again.";
                return View(viewModel);
            }

            // An id that was never issued and one whose 30 minutes have passed look the same here.
            if (!sessionShareInfoCache.TryGet(ssid, out var sessionInfo))
            {
                logger.LogWarning("The provided secure session ID is invalid or expired.");
                ViewBag.ErrorMessage = "Unable to find the related remote session.";
                return View(viewModel);
            }

            if (string.IsNullOrEmpty(sessionInfo.TargetDirectory))
            {
                logger.LogWarning("Target share folder {sessionInfo.TargetDirectory} was not found.",
                    sessionInfo.TargetDirectory);

                ViewBag.ErrorMessage = "Unable to access the shared folder.";
                return View(viewModel);
            }


            if (!Directory.Exists(sessionInfo.TargetDirectory))
            {
                logger.LogWarning("Target share folder {sessionInfo.TargetDirectory} does not exist.",
                    sessionInfo.TargetDirectory);
                ViewBag.ErrorMessage = "Unable to access the shared folder.";
                return View(viewModel);
            }

            // Held as int for logging and cast back to uint for the native call.
            var sessionId = (int)sessionInfo.SessionId;

            if (!NativeMethods.WTSQueryUserToken((uint)sessionId, out IntPtr token))
            {
                int lastError = Marshal.GetLastWin32Error();
                logger.LogError(
                    "WTSQueryUserToken failed for session {SessionId}: error code 0x{ErrorCode:X8}",
                    sessionId, lastError);
                ViewBag.ErrorMessage = "Failed to retrieve the remote session information.";
                return View(viewModel);
            }


            WindowsIdentity? windowsIdentity = null;
            // Only assigned inside the try. The catch returns, so the read after the finally
            // always sees a value.
            bool hasWritePermission;
            try
            {
                logger.LogDebug("Process identity : {User}", WindowsIdentity.GetCurrent().Name);
                windowsIdentity = new WindowsIdentity(token);

                logger.LogDebug("Token identity : {User}", windowsIdentity.Name);

                logger.LogInformation(
                    "AUDIT: Session impersonation initiated - SessionId={SessionId}, TargetUser={User}, Caller={Caller}, Purpose=QRCodeGeneration",
                    sessionId, windowsIdentity.Name, WindowsIdentity.GetCurrent().Name);

                // As in GenerateSecureId, impersonation is thread-bound and no await occurs before
                // RevertToSelf.
                if (!NativeMethods.ImpersonateLoggedOnUser(token))
                {
                    int lastError = Marshal.GetLastWin32Error();
                    logger.LogError(
                        "ImpersonateLoggedOnUser failed for session {SessionId}: error code 0x{ErrorCode:X8}",
                        sessionId, lastError);
                    logger.LogWarning(
                        "AUDIT: Session impersonation failed - SessionId={SessionId}, ErrorCode=0x{ErrorCode:X8}, Caller={Caller}",
                        sessionId, lastError, WindowsIdentity.GetCurrent().Name);
                    ViewBag.ErrorMessage = "An error occurred while checking permissions.";
                    return View(viewModel);
                }

                var impersonatedUser = WindowsIdentity.GetCurrent().Name;
                logger.LogDebug("Impersonated identity : {User}", impersonatedUser);

                logger.LogDebug("Checking write permissions for directory: {Directory}",
                    sessionInfo.TargetDirectory);
                // Runs under the session user's identity, so the check reflects that user's rights
                // and not those of the service.
                hasWritePermission = CredentialHelper.CanWriteToFolder(sessionInfo.TargetDirectory);
                logger.LogInformation(
                    "AUDIT: Permission check completed - SessionId={SessionId}, Directory={Directory}, CanWrite={CanWrite}, User={User}",
                    sessionId, sessionInfo.TargetDirectory, hasWritePermission, impersonatedUser);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Unexpected error during token impersonation for session {SessionId}", sessionId);
                ViewBag.ErrorMessage = "An error occurred while checking permissions.";
                return View(viewModel);
            }
            finally
            {
                // Runs on every exit from the try, including the early return after a failed
                // ImpersonateLoggedOnUser and the catch path, followed by releasing the token and
                // the identity.
                NativeMethods.RevertToSelf();
                logger.LogDebug("AUDIT: Reverted to original identity after impersonation - SessionId={SessionId}", sessionId);
                NativeMethods.CloseHandle(token);
                windowsIdentity?.Dispose();
            }

            // A folder the session user cannot write to stops the page here, and no QR code is
            // produced.
            if (!hasWritePermission)
            {
                ViewBag.ErrorMessage = "Unauthorized access.";
                return View(viewModel);
            }

            // The QR code encodes the ssid as the secureSessionId that the ShareFile page reads.
            var url = webPortalUrlService.BuildPublicActionUrl("ShareFile", "Session", new { secureSessionId = ssid });

            // The URL is rejected when it is empty, or when it parses as an absolute URI with a
            // loopback host, since a phone cannot reach this machine through it. A string that
            // does not parse as an absolute URI passes the loopback check unchanged.
            if (string.IsNullOrEmpty(url))
            {
                logger.LogError("Could not resolve a public WebPortal URL; QR code cannot be generated for session {SessionId}", sessionId);
                ViewBag.ErrorMessage = "Unable to determine the public server URL. Please contact your administrator.";
                return View(viewModel);
            }

            // The WebPortal URL shared with phones must be reachable from the phones' network;
            // localhost is never a usable value there.
            if (Uri.TryCreate(url, UriKind.Absolute, out var publicUri) && publicUri.IsLoopback)
            {
                logger.LogError("Cannot generate a QR code for loopback WebPortal URL {Url} in session {SessionId}", url, sessionId);
                ViewBag.ErrorMessage = "The public server URL cannot point to localhost. Please contact your administrator.";
                return View(viewModel);
            }

            logger.LogInformation("Generating QR code for session {SessionId}", sessionId);
            // The URL passed in carries the same ssid, read on the ShareFile page as
            // secureSessionId, so the scan leads straight to that session's upload form.
            var qrCodeImageBytes = QrCodeProvider.GetQrCodeImage(url, 10);
            var base64Image = Convert.ToBase64String(qrCodeImageBytes);
            // Encoded as a data URI of the form "data:<mime>;base64,<bytes>", so the view can
            // embed the image inline without a second request.
            viewModel.QrCode = $"data:{QrCodeProvider.GetMimeType()};base64,{base64Image}";
            // The plain URL is also given to the view alongside the image.
            viewModel.UploadUrl = url;

            return View(viewModel);
        }
    }
}

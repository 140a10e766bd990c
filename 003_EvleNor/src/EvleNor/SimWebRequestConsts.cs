/*
 * Names the HTTP status codes that web request results are compared with, first under descriptive
 * names and then under short aliases that refer back to them, so each number is defined once.
 */
namespace EvleNor
{
    /// <summary>
    /// HTTP status codes the web requests compare SimWebRequest.status with.
    /// </summary>
    public static class SimWebRequestConsts
    {
        public const int SuccessOk = 200;
        public const int SuccessCreated = 201;
        public const int SuccessAccepted = 202;
        public const int ClientErrorBadRequest = 400;
        public const int ClientErrorUnauthorised = 401;
        public const int ClientErrorForbidden = 403;
        public const int ClientErrorNotAcceptable = 406;
        public const int ClientErrorPreconditionFailed = 412;
    }

    /// <summary>
    /// Short names for the same status codes.
    /// </summary>
    public static class SC
    {
        /// <summary>
        /// The aliases cover only six of the codes, and 202 Accepted and 406 Not Acceptable have no
        /// short name.
        /// </summary>
        public const int OK = SimWebRequestConsts.SuccessOk;
        public const int CREATED = SimWebRequestConsts.SuccessCreated;
        public const int BAD_REQUEST = SimWebRequestConsts.ClientErrorBadRequest;
        public const int UNAUTHORIZED = SimWebRequestConsts.ClientErrorUnauthorised;
        public const int FORBIDDEN = SimWebRequestConsts.ClientErrorForbidden;
        public const int PRECONDITION_FAILED = SimWebRequestConsts.ClientErrorPreconditionFailed;
    }
}

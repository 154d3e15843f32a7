/*
 * MVC exception filter that turns any unhandled action exception into a 500 response with a
 * ProblemDetails body. It first logs the exception together with the request path. The exception
 * message is copied into Detail only when the host environment is Development; otherwise the
 * client sees just the generic title and the path.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace WebPortal.Filters
{
    public class ApiExceptionFilter : IExceptionFilter
    {
        private readonly ILogger<ApiExceptionFilter> logger;
        private readonly IWebHostEnvironment env;

        public ApiExceptionFilter(ILogger<ApiExceptionFilter> logger, IWebHostEnvironment env)
        {
            this.logger = logger;
            this.env = env;
        }

        public void OnException(ExceptionContext context)
        {
            logger.LogError(context.Exception, 
                          "Unhandled exception occurred. Path: {Path}", 
                          context.HttpContext.Request.Path);

            var problemDetails = new ProblemDetails
            {
                Status = StatusCodes.Status500InternalServerError,
                Title = "An error occurred while processing your request",
                Instance = context.HttpContext.Request.Path
            };

            // Only include exception details in development
            if (env.IsDevelopment())
            {
                problemDetails.Detail = context.Exception.Message;
            }

            // Both the ProblemDetails Status and the ObjectResult StatusCode are set to 500, so
            // the body and the response status agree.
            context.Result = new ObjectResult(problemDetails)
            {
                StatusCode = StatusCodes.Status500InternalServerError
            };

            // Marking the exception as handled stops MVC from rethrowing it to the rest of the
            // pipeline once Result has been set.
            context.ExceptionHandled = true;
        }
    }
}

/*
 * A ServiceBase whose application and service configuration hooks both do nothing, adding no
 * middleware or services.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using PC.Framework.Core;

namespace PC.Server.Main;

public class FrameworkMainService : ServiceBase
{
    public override void ConfigApplication(IApplicationBuilder app)
    {
    }

    public override void ConfigureServices(IServiceCollection services)
    {
    }
}

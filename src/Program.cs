/*
 * Starts the web server: loads the plugs, collects ServiceBase instances from this program's
 * assembly and the plugs' assemblies, lets each one register services before Build and configure
 * the built app after it, then maps the controllers and MessageHub and broadcasts every framework
 * message to all connected desktop clients.
 */
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using PC.Framework.Core;
using PC.Framework.Core.Utils;

namespace PC.Server.Main;

public class Program
{
    public static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var plugs = PlugHelper.LoadPlug().ToList();
        // 主程序与每个插件的 ServiceBase
        var serviceBases = AssemblyHelper.GetInstances<ServiceBase>(plugs.Select(x => x.GetType().Assembly)
            .Prepend(typeof(Program).Assembly).Distinct());

        builder.Services.AddControllers(x => x.AllowEmptyInputInBodyModelBinding = true).AddNewtonsoftJson();
        builder.Services.AddSignalR();
        // One instance backs both registrations, so answers that reach the SignalRClient also
        // raise the event seen through ISignalRClient.
        builder.Services.AddSingleton<SignalRClient>()
            .AddSingleton<ISignalRClient>(x => x.GetRequiredService<SignalRClient>());
        plugs.ForEach(x => builder.Services.AddSingleton(x));
        serviceBases.ForEach(x => x.ConfigureServices(builder.Services));

        var app = builder.Build();
        serviceBases.ForEach(x => x.ConfigApplication(app));
        app.MapControllers();
        app.MapHub<MessageHub>("/messageHub");

        // 框架消息交给桌面端
        var hubContext = app.Services.GetRequiredService<IHubContext<MessageHub>>();
        FrameworkCore.Instance.FrameworkMessageAdded += x =>
            hubContext.Clients.All.SendAsync("ReceiveMessage", new SignalRMessage(x.Type, x.Message));
        app.Run();
    }
}

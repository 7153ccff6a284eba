/*
 * Starts the WebAssembly app with App rendered into the #app element, registering the HTTP client
 * factory plus one app-wide counter and sign-in state provider.
 */
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using TicketingFront;
using TicketingFront.Services;
using TicketingFront.SignIn;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");

builder.Services.AddHttpClient();
builder.Services.AddSingleton<ISingletonService, SingletonService>();
builder.Services.AddSingleton<AuthenticationStateProvider, SignInStateProvider>();

await builder.Build().RunAsync();

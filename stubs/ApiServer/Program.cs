// Stand-in for the delivery cloud API (api.lanviza.example / api.shopapp.example), bound to 127.0.0.1.
var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
app.MapGet("/", () => "LanviZa API stand-in");
app.Run();

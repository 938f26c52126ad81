// Stand-in for the vendor's server and for TSETMC, which cannot be had here (see README, "Stand-ins").
// Start: dotnet run --project stubs/StandIn -- --urls "http://127.0.0.1:5080;https://127.0.0.1:5443"
using BELVEMEX.StandIn;

var app = StandInApp.Build(args);
app.Run();

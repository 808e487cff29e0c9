// Stands in for the sites service and the AI service: one program, each service under its own base
// path (/sites and /ai), state in memory for the life of the process.
Stubs.Services.ServicesHost.Build(args).Run();

// Stand-in for the DMS server, written from what the library sends: serves on the loopback until ended.
int port = args.Length > 0 ? int.Parse(args[0]) : 9090;
new DmsServer.StandInServer(port).Start();
Console.WriteLine("DMS stand-in listening on http://localhost:" + port + "/");
Thread.Sleep(Timeout.Infinite);

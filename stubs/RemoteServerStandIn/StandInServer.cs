// Stands in for the product's cloud API and its categorization service: an HttpListener server with
// in-memory state (optionally seeded from JSON), answering from the seed and from what was posted.
using System;
using System.Net;
using Newtonsoft.Json;

namespace RemoteServerStandIn
{
    public class State
    {
    }

    public class StandInServer
    {
        private readonly HttpListener _listener = new HttpListener();
        public State State { get; }

        public StandInServer(string prefix, string seedJson)
        {
            _listener.Prefixes.Add(prefix);
            State = seedJson == null ? new State() : JsonConvert.DeserializeObject<State>(seedJson);
        }

        public void Start() => _listener.Start();

        public void Stop() => _listener.Stop();
    }
}

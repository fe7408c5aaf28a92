// Stands in for the usage-log service that 001's AnalyticLogManager sends start and end times to
// (001/src/WcfProxies/Coolendar2Log/ICore.cs): records each entry it receives.
using System;
using System.ServiceModel;
using Weldefen.Coolendar2.WcfProxies.Coolendar2Log;

namespace Weldefen.Coolendar2.StandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class LogService : ICore
    {
        readonly DataStore store;

        public LogService(DataStore store)
        {
            this.store = store;
        }

        public void AddStartDateTimeLog(string identifier)
        {
            this.Add(LogEntryKind.Start, identifier);
        }

        public void AddEndDateTimeLog(string identifier)
        {
            this.Add(LogEntryKind.End, identifier);
        }

        void Add(LogEntryKind kind, string identifier)
        {
            var entry = new LogEntry() { Kind = kind, Identifier = identifier, ReceivedDate = DateTimeOffset.Now };
            lock (this.store.SyncRoot)
                this.store.LogEntries.Add(entry);
            Console.WriteLine("log: {0} {1} at {2:u}", kind, identifier, entry.ReceivedDate);
        }
    }
}

// Stands in for the notice service that 001's NoticeManager asks
// (001/src/WcfProxies/CoolendarNotice/ICore.cs, 004's contracts): the notices of the data file.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using Weldefen.Coolendar2.WcfProxies.CoolendarNotice;
using Weldefen.CoolendarCommonApi.DataContracts;
using Weldefen.CoolendarNoticeApi.DataContracts;

namespace Weldefen.Coolendar2.StandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class NoticeService : ICore
    {
        readonly DataStore store;

        public NoticeService(DataStore store)
        {
            this.store = store;
        }

        public IList<ThenNoticeKey> GetThenNoticeKey(ThenNoticeFilter filter)
        {
            Faults.Check(Faults.Require(filter, "filter"));

            lock (this.store.SyncRoot)
            {
                return this.store.Notices
                    .Where(n => n.IsInUse && n.StartDate <= filter.Date && filter.Date < n.EndDate)
                    .Where(n => filter.CultureCode == null || n.CultureCode == filter.CultureCode)
                    .Where(n => !filter.Target.HasValue || n.Target == filter.Target.Value)
                    .Where(n => filter.TargetVersion == null || Notice.IsInTargetVersionRange(n.TargetVersionRange, filter.TargetVersion))
                    .Where(n => !filter.IsUrgent.HasValue || n.IsUrgent == filter.IsUrgent.Value)
                    .OrderBy(n => n.Key)
                    .Select(n => new ThenNoticeKey() { Key = n.Key, IsUrgent = n.IsUrgent })
                    .ToList();
            }
        }

        public IList<Notice> GetNoticeByKey(IList<int> keys)
        {
            lock (this.store.SyncRoot)
                return (keys ?? new int[0]).SelectMany(k => this.store.Notices.Where(n => n.Key == k)).ToList();
        }

        public IList<Notice> GetNotice(NoticeFilter filter, Range range, Sort<NoticeSortTarget> sort)
        {
            Faults.Check(Faults.Require(filter, "filter"));
            Faults.Check(range);
            Faults.Check(sort);

            var words = Query.Words(filter.SearchWords);

            lock (this.store.SyncRoot)
            {
                var notices = this.store.Notices
                    .Where(n => n.IsInUse)
                    .Where(n => filter.CultureCode == null || n.CultureCode == filter.CultureCode)
                    .Where(n => !filter.StartDate.HasValue || n.EndDate > filter.StartDate.Value)
                    .Where(n => !filter.EndDate.HasValue || n.StartDate < filter.EndDate.Value)
                    .Where(n => !filter.Target.HasValue || n.Target == filter.Target.Value)
                    .Where(n => !filter.ContentType.HasValue || n.ContentType == filter.ContentType.Value)
                    .Where(n => !filter.IsUrgent.HasValue || n.IsUrgent == filter.IsUrgent.Value)
                    .Where(n => words.All(w =>
                        ((filter.SearchTargets & NoticeSearchTargets.Title) != 0 && Query.Contains(n.Title, w)) ||
                        ((filter.SearchTargets & NoticeSearchTargets.Content) != 0 && Query.Contains(n.Content, w))));

                notices = sort != null && sort.Direction == ListSortDirection.Descending
                    ? notices.OrderByDescending(n => n.Key)
                    : notices.OrderBy(n => n.Key);

                return Query.Page(notices, range).ToList();
            }
        }
    }
}

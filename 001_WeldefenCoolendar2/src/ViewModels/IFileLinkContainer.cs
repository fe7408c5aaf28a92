/*
 * Contract pairing an integer Key with a list of API FileLink records.
 */
using System.Collections.Generic;

namespace Weldefen.Coolendar2.ViewModels {
    public interface IFileLinkContainer {

        int Key { get; }

        IList<Coolendar2Api.DataContracts.FileLink> FileLinks { get; }
    }
}

using System.Runtime.CompilerServices;

// The client library shares this assembly's Data.DataConstraint instead of holding its own copy.
[assembly: InternalsVisibleTo("Weldefen.Coolendar2Api")]

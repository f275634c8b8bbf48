/*
 * Orders command view models for display: nulls first, then IgnoredDuplicate commands before all
 * others, then by parsed creation time, sequence number and finally id ignoring case. The single
 * Default instance holds no state.
 */
using System;
using System.Collections.Generic;

namespace TelteRo.CommandsGrid
{
  public sealed class CommandViewModelComparer : IComparer<CommandViewModel>
  {
    private static readonly CommandViewModelComparer DefaultInstance = new CommandViewModelComparer();
    public static CommandViewModelComparer Default { get { return DefaultInstance; } }

    public int Compare(CommandViewModel x, CommandViewModel y)
    {
      var n1 = Check.IsNull(x);
      var n2 = Check.IsNull(y);
      if (n1 && n2)
        return 0;
      if (n1)
        return -1;
      if (n2)
        return 1;

      // Example: x IgnoredDuplicate gives -1, y Error gives 1, so the compare is negative and x
      // sorts first.
      var state1 = (x.State == Modularity.Commands.PluginCommandState.IgnoredDuplicate ? -1 : 1);
      var state2 = (y.State == Modularity.Commands.PluginCommandState.IgnoredDuplicate ? -1 : 1);
      int result; var cmp = Comparer<int>.Default;
      result = cmp.Compare(state1, state2);
      if (result != 0)
        return result;

      // Missing or unparseable timestamps become null and sort before any parsed time.
      var createdUtc1 = TryParseUtcString(x.CreatedUtc);
      var createdUtc2 = TryParseUtcString(y.CreatedUtc);
      result = CompareDateTimes(createdUtc1, createdUtc2);
      if (result != 0)
        return result;

      result = cmp.Compare(x.SequenceNumber, y.SequenceNumber);
      if (result != 0)
        return result;

      // Last tie-breaker; ids equal apart from case, with all other keys equal, compare as 0.
      result = System.StringComparer.InvariantCultureIgnoreCase.Compare(x.Id, y.Id);
      if (result != 0)
        return result;

      return 0;
    }

    private DateTime? TryParseUtcString(string utcString)
    {
      var ic = System.Globalization.CultureInfo.InvariantCulture;
      DateTime tmp;
      if (DateTime.TryParse(utcString, ic, System.Globalization.DateTimeStyles.None, out tmp))
        return tmp;
      return null;
    }

    private int CompareDateTimes(DateTime? a, DateTime? b)
    {
      var n1 = Check.IsNull(a);
      var n2 = Check.IsNull(b);
      if (n1 && n2)
        return 0;
      if (n1)
        return -1;
      if (n2)
        return 1;

      return DateTime.Compare(a.Value, b.Value);
    }
  }
}

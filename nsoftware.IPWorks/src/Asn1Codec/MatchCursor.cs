/*
 * Steps through the matches of a regex over a fixed input one at a time, remembering where the
 * previous match ended so the text between matches can be rebuilt. Reset rewinds to the first
 * match and records whether any exists. ReplaceAllMatches uses that position state to splice each
 * match's substitution between the untouched stretches of input.
 */
namespace Asn1Codec
{
using System;
using System.Text.RegularExpressions;

using Support;

class MatchCursor
{
	private MatchCollection matches;
	private int nextIndex;
	private Match current;
	private int matchStart;
	private int matchEnd;
	/// <summary>
	/// End of the match before the current one; GetPrecedingText slices from here up to matchStart.
	/// </summary>
	private int previousEnd;
	private bool found;
	private string input = "";

	public MatchCursor(String input, MatchCollection mc)
	{
		this.input = input;
		matches = mc;
		Reset();
	}

	public bool HasAnyMatch()
	{
		return found;
	}

	public bool MoveNextMatch()
	{
		bool result = false;

		if(matches != null)
		{
			result = nextIndex < matches.Count ;

			if(result)
			{
				current = matches[nextIndex++];
				previousEnd = matchEnd;
				matchStart = current.Index;
				matchEnd = matchStart + current.Length;
			}
			else
			{
				current = null;
			}
		}
		return result;
	}

	public bool IsMatchFound()
	{
		return found;
	}

	public bool IsGroupEmpty(int groupnum)
	{
		string group =GetGroupValue(groupnum);

		return group == null || group.Length == 0;
	}

	/// <summary>
	/// Needs a current match; Group.Value is "" for a group that did not take part in the match.
	/// </summary>
	public string GetGroupValue(int groupnum)
	{
		return current.Groups[groupnum].Value;
	}

	public void Reset()
	{
		nextIndex = 0;
		current = null;
		matchStart = 0;
		matchEnd = 0;
		previousEnd = 0;

		found = MoveNextMatch();
	}

	public String GetPrecedingText()
	{
		return CodecUtilities.SubstringRange(input, previousEnd, matchStart);
	}

	public void AppendReplacement(TextBuilder sb, String replacement)
	{
		sb.Append(current.Result(replacement));
	}

	public string GetReplacement(string replacement)
	{
		TextBuilder sb = new TextBuilder();
		AppendReplacement(sb, replacement);
		return sb.GetText();
	}

	public String GetRemainingText()
	{
		return CodecUtilities.SubstringFrom(input, matchEnd);
	}

	/// <summary>
	/// Assumes at least one match, because the current match is used before MoveNextMatch is
	/// checked; for input "a1b2c", pattern \d and replacement "#" this appends "a", "#", "b", "#",
	/// then the remainder "c". The closing Reset puts the cursor back on the first match.
	/// </summary>
	public void AppendAllReplacements(TextBuilder sb, string replacement)
	{
		Reset();

		do
		{
			sb.Append(GetPrecedingText());
			AppendReplacement(sb, replacement);
		} while(MoveNextMatch());

		sb.Append(GetRemainingText());
		Reset();
	}

	public string ReplaceAllMatches(String replacement)
	{
		if(!HasAnyMatch())
		{
			return input;
		}
		TextBuilder sb = new TextBuilder();
		AppendAllReplacements(sb, replacement);
		return sb.GetText();
	}
}
}

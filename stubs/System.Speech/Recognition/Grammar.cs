// Stand-in for the grammar building blocks of System.Speech.Recognition (Grammar, GrammarBuilder, Choices, SemanticResultKey, SemanticResultValue): each keeps its part of a small tree that the stand-in engine matches heard words against.
using System;
using System.Collections.Generic;

namespace System.Speech.Recognition
{
	// A part of the grammar tree. Match calls next for each way the part can take the heard words from pos on,
	// until one call returns true.
	internal interface IGrammarPart
	{
		bool Match(Hearing h, int pos, GrammarPath path, Func<int, GrammarPath, bool> next);
	}

	public class Grammar
	{
		internal readonly GrammarBuilder root;

		public Grammar(GrammarBuilder builder)
		{
			root = builder;
		}
	}

	// A sequence: words and parts one after the other.
	public class GrammarBuilder : IGrammarPart
	{
		readonly List<IGrammarPart> parts = new List<IGrammarPart>();

		public GrammarBuilder()
		{
		}

		internal GrammarBuilder(IGrammarPart part)
		{
			parts.Add(part);
		}

		public void Append(string phrase)
		{
			parts.Add(new Words(phrase));
		}

		public void Append(GrammarBuilder builder)
		{
			parts.Add(builder);
		}

		public static implicit operator GrammarBuilder(Choices alternateChoices)
		{
			return alternateChoices.ToGrammarBuilder();
		}

		public static implicit operator GrammarBuilder(SemanticResultValue semanticValue)
		{
			return new GrammarBuilder(semanticValue);
		}

		bool IGrammarPart.Match(Hearing h, int pos, GrammarPath path, Func<int, GrammarPath, bool> next)
		{
			return MatchFrom(0, h, pos, path, next);
		}

		bool MatchFrom(int idx, Hearing h, int pos, GrammarPath path, Func<int, GrammarPath, bool> next)
		{
			if (idx == parts.Count)
				return next(pos, path);
			if (h.OutOfWords(pos))
				return h.Done(path);
			return parts[idx].Match(h, pos, path, (p, pa) => MatchFrom(idx + 1, h, p, pa, next));
		}
	}

	// Alternatives: the first one that fits wins.
	public class Choices : IGrammarPart
	{
		readonly List<GrammarBuilder> alternatives = new List<GrammarBuilder>();

		public void Add(params GrammarBuilder[] alternateChoices)
		{
			alternatives.AddRange(alternateChoices);
		}

		public GrammarBuilder ToGrammarBuilder()
		{
			return new GrammarBuilder(this);
		}

		bool IGrammarPart.Match(Hearing h, int pos, GrammarPath path, Func<int, GrammarPath, bool> next)
		{
			if (h.OutOfWords(pos))
				return h.Done(path);
			foreach (IGrammarPart a in alternatives)
				if (a.Match(h, pos, path, next))
					return true;
			return false;
		}
	}

	// Names what its content hears: the semantic value set inside becomes the value of this key in the result.
	public class SemanticResultKey : IGrammarPart
	{
		readonly string key;
		readonly GrammarBuilder content = new GrammarBuilder();

		public SemanticResultKey(string semanticResultKey, params GrammarBuilder[] builders)
		{
			key = semanticResultKey;
			foreach (GrammarBuilder b in builders)
				content.Append(b);
		}

		public GrammarBuilder ToGrammarBuilder()
		{
			return new GrammarBuilder(this);
		}

		bool IGrammarPart.Match(Hearing h, int pos, GrammarPath path, Func<int, GrammarPath, bool> next)
		{
			return ((IGrammarPart)content).Match(h, pos, path.OpenKey(), (p, pa) => next(p, pa.CloseKey(key)));
		}
	}

	// A phrase that, when heard, sets the value of the enclosing key.
	public class SemanticResultValue : IGrammarPart
	{
		readonly Words phrase;
		readonly object value;

		public SemanticResultValue(string phrase, object value)
		{
			this.phrase = new Words(phrase);
			this.value = value;
		}

		bool IGrammarPart.Match(Hearing h, int pos, GrammarPath path, Func<int, GrammarPath, bool> next)
		{
			return ((IGrammarPart)phrase).Match(h, pos, path, (p, pa) => next(p, pa.SetValue(value)));
		}
	}

	// Literal words, to be heard in this order.
	internal class Words : IGrammarPart
	{
		readonly string[] words;

		public Words(string phrase)
		{
			List<string> w = new List<string>();
			foreach (string s in phrase.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
				if (Hearing.Normalize(s).Length > 0)
					w.Add(s);
			words = w.ToArray();
		}

		public bool Match(Hearing h, int pos, GrammarPath path, Func<int, GrammarPath, bool> next)
		{
			foreach (string w in words)
			{
				if (h.OutOfWords(pos))
					return h.Done(path);
				if (!h.Fits(pos, w))
					return false;
				path = path.AddWord(w, h.Clear(pos));
				pos++;
			}
			return next(pos, path);
		}
	}
}

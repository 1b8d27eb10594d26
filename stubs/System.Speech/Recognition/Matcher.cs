// Stand-in for the speech engine's matching of heard words against the loaded grammars (no counterpart in the public API).
using System;
using System.Collections.Generic;

namespace System.Speech.Recognition
{
	// The words heard so far, matched against the grammar trees. With prefix set, running out of words
	// anywhere along a path counts as a fit (a hypothesis); otherwise a path must take all the words.
	internal class Hearing
	{
		readonly string[] words;
		readonly bool[] clear;
		readonly int count;
		readonly bool prefix;
		GrammarPath found;

		public Hearing(string[] words, bool[] clear, int count, bool prefix)
		{
			this.words = words;
			this.clear = clear;
			this.count = count;
			this.prefix = prefix;
		}

		// Case and the punctuation around a word do not count.
		public static string Normalize(string word)
		{
			int a = 0, b = word.Length;
			while (a < b && !char.IsLetterOrDigit(word[a]))
				a++;
			while (b > a && !char.IsLetterOrDigit(word[b - 1]))
				b--;
			return word.Substring(a, b - a).ToUpperInvariant();
		}

		public bool OutOfWords(int pos)
		{
			return prefix && pos == count;
		}

		public bool Fits(int pos, string grammarword)
		{
			return pos < count && Normalize(grammarword) == words[pos];
		}

		public bool Clear(int pos)
		{
			return clear[pos];
		}

		public bool Done(GrammarPath path)
		{
			found = path;
			return true;
		}

		// The first path, in grammar order, that fits; null when none does.
		public RecognitionResult Match(List<Grammar> grammars)
		{
			foreach (Grammar g in grammars)
				if (((IGrammarPart)g.root).Match(this, 0, GrammarPath.Empty, (p, path) => p == count && Done(path)))
					return found.ToResult();
			return null;
		}
	}

	// One way through the grammar: the grammar words taken so far and the semantic keys filled (immutable,
	// so that trying an alternative does not disturb the others).
	internal class GrammarPath
	{
		class Word
		{
			public string text;
			public bool clear;
			public Word prev;
		}

		class Entry
		{
			public string key;
			public SemanticValue value;
			public Entry next;
		}

		class Frame
		{
			public Frame parent;
			public Entry entries;
			public object value;

			public SemanticValue ToSemantics()
			{
				Dictionary<string, SemanticValue> d = new Dictionary<string, SemanticValue>();
				List<Entry> l = new List<Entry>();
				for (Entry e = entries; e != null; e = e.next)
					l.Insert(0, e);
				foreach (Entry e in l)
					d[e.key] = e.value;
				return new SemanticValue(value, d);
			}
		}

		readonly Word words;
		readonly Frame frame;

		public static readonly GrammarPath Empty = new GrammarPath(null, new Frame());

		GrammarPath(Word words, Frame frame)
		{
			this.words = words;
			this.frame = frame;
		}

		public GrammarPath AddWord(string text, bool clear)
		{
			return new GrammarPath(new Word { text = text, clear = clear, prev = words }, frame);
		}

		public GrammarPath SetValue(object value)
		{
			return new GrammarPath(words, new Frame { parent = frame.parent, entries = frame.entries, value = value });
		}

		public GrammarPath OpenKey()
		{
			return new GrammarPath(words, new Frame { parent = frame });
		}

		public GrammarPath CloseKey(string key)
		{
			Frame p = frame.parent;
			Entry e = new Entry { key = key, value = frame.ToSemantics(), next = p.entries };
			return new GrammarPath(words, new Frame { parent = p.parent, entries = e, value = p.value });
		}

		// Keys still open (a hypothesis ending inside them) are left out.
		public RecognitionResult ToResult()
		{
			Frame root = frame;
			while (root.parent != null)
				root = root.parent;

			List<string> text = new List<string>();
			int clearcount = 0;
			for (Word w = words; w != null; w = w.prev)
			{
				text.Insert(0, w.text);
				if (w.clear)
					clearcount++;
			}
			float confidence = text.Count > 0 ? (float)clearcount / text.Count : 0f;
			return new RecognitionResult(string.Join(" ", text), confidence, root.ToSemantics());
		}
	}
}

// Stand-in for the recognition results of System.Speech.Recognition (RecognitionResult, SemanticValue and the event arguments).
using System;
using System.Collections.Generic;

namespace System.Speech.Recognition
{
	public class RecognitionResult
	{
		internal RecognitionResult(string text, float confidence, SemanticValue semantics)
		{
			Text = text;
			Confidence = confidence;
			Semantics = semantics;
		}

		// The grammar's words along the path that fitted, joined by single spaces.
		public string Text { get; private set; }
		// The share of the words that were heard clearly, 0..1.
		public float Confidence { get; private set; }
		public SemanticValue Semantics { get; private set; }
	}

	public class SemanticValue
	{
		readonly Dictionary<string, SemanticValue> children;

		internal SemanticValue(object value, Dictionary<string, SemanticValue> children)
		{
			Value = value;
			this.children = children;
		}

		public object Value { get; private set; }

		public int Count
		{
			get { return children.Count; }
		}

		public bool ContainsKey(string key)
		{
			return children.ContainsKey(key);
		}

		public SemanticValue this[string key]
		{
			get { return children[key]; }
		}
	}

	public class RecognitionEventArgs : EventArgs
	{
		internal RecognitionEventArgs(RecognitionResult result)
		{
			Result = result;
		}

		public RecognitionResult Result { get; private set; }
	}

	public class SpeechRecognizedEventArgs : RecognitionEventArgs
	{
		internal SpeechRecognizedEventArgs(RecognitionResult result) : base(result)
		{
		}
	}

	public class SpeechHypothesizedEventArgs : RecognitionEventArgs
	{
		internal SpeechHypothesizedEventArgs(RecognitionResult result) : base(result)
		{
		}
	}

	public class RecognizeCompletedEventArgs : EventArgs
	{
		internal RecognizeCompletedEventArgs()
		{
		}
	}
}

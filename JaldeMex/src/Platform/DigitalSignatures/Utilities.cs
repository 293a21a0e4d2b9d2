/*
 * Loads XML with DTD processing prohibited and no resolver, and runs an action after a timer-based
 * delay. The three public loaders each wrap their input in a StreamReader and pass it to
 * ReadFromStream, which builds the document.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Security.Cryptography;

namespace JaldeMex.Platform.DigitalSignatures
{
	public static class Utilities 
	{
		public static XmlDocument LoadXmlStringInSecureWay(string xmlString)
		{
			if ((ReferenceEquals(xmlString, null)))
			{
				throw new ArgumentNullException("xmlString");
			}

			// The string is encoded to UTF-8 bytes and read back through a StreamReader, whose
			// default encoding is UTF-8.
			using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(xmlString)))
			{
				using (var sr = new StreamReader(ms))
				{
					return ReadFromStream(sr);
				}
			}
		}


		public static XmlDocument LoadXmlDocInSecureWay(string path)
		{
			if ((ReferenceEquals(path, null)))
			{
				throw new ArgumentNullException("path");
			}

			using (var sr = new StreamReader(path))
			{
				return ReadFromStream(sr);
			}
		}
		

		public static XmlDocument LoadXmlDocInSecureWay(Stream stream)
		{
			if((ReferenceEquals(stream, null)))
			{
				throw new ArgumentNullException("stream");
			}

			// Disposing the StreamReader also disposes the caller's stream, so the stream cannot
			// be reused after this call.
			using(var sr = new StreamReader(stream))
			{
				return ReadFromStream(sr);
			}
		}
		
		private static XmlDocument ReadFromStream(StreamReader sr)
		{
			if ((ReferenceEquals(sr, null)))
			{
				throw new ArgumentNullException("sr");
			}

			// Prohibit makes any DOCTYPE raise an XmlException, and a null resolver stops external
			// resources from being fetched.
			var settings = new XmlReaderSettings
			{
				DtdProcessing = DtdProcessing.Prohibit,
				XmlResolver = null
			};
			
			var reader = XmlReader.Create(sr, settings);

			var doc = new XmlDocument
			{
			};

			doc.Load(reader);
			return doc;
		}


		/// <summary>
		/// Returns at once; an exception thrown by the action stays inside the continuation task
		/// and never reaches this caller.
		/// </summary>
		public static void ContinueAfterDelay(int millisecondsDelay, Action action)
		{
			if ((ReferenceEquals(action, null)))
			{
				throw new ArgumentNullException("action");
			}

			Delay(millisecondsDelay).ContinueWith(_ =>
			{
				action();
			});
		}

		static Task Delay(int milliseconds)
		{
			TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
			System.Threading.Timer timer = null;
			// The callback-only Timer constructor creates a disabled timer, so timer is assigned
			// before Change arms it; a period of -1 makes it fire once.
			timer = new System.Threading.Timer(_ =>
			{
				tcs.SetResult(null);
				timer.Dispose();
			});
			timer.Change(milliseconds, -1);
			return tcs.Task;
		}
	}
}

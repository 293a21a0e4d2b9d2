/*
 * Turns a sequence of VerificationResult records into a plain-text report. The constructor only
 * stores the sequence and the allowed-key store. Build reads the sequence once, splits it into
 * valid and invalid lists, each divided into satellite and non-satellite, and passes them to the
 * private Dump methods. Those methods append sections to one shared StringBuilder in a fixed
 * order: headline, summary, invalid files, valid files, allowed keys, then distinct certificates.
 * Every section after the summary is left out when it has nothing to list.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace JaldeMex.Platform.DigitalSignatures
{
	public sealed class TextualVerificationResultsBuilder
	{
		private readonly System.Collections.Generic.IEnumerable<VerificationResult> verifiedFiles;

		private readonly AllowedPublicKeysStore allowedPublicKeysStore;

		public TextualVerificationResultsBuilder(System.Collections.Generic.IEnumerable<VerificationResult> verifiedFiles, AllowedPublicKeysStore allowedPublicKeysStore)
		{
			// Both arguments are checked here so Build can use them without guards; the sequence
			// itself is not enumerated until Build runs.
			if ((ReferenceEquals(verifiedFiles, null)))
			{
				throw new ArgumentNullException("verifiedFiles");
			}

			if ((ReferenceEquals(allowedPublicKeysStore, null)))
			{
				throw new ArgumentNullException("allowedPublicKeysStore");
			}

			this.verifiedFiles = verifiedFiles;
			this.allowedPublicKeysStore = allowedPublicKeysStore;
		}

		public string Build()
		{
			var sb = new StringBuilder();

			// ToList enumerates the source once, so a lazy sequence is not re-run by each of the
			// filters below.
			var allVerifications = verifiedFiles.ToList();
			// Verified and Valid are separate flags: the summary's pending count is the total
			// minus this count, for example 10 records with 8 verified prints "10 (2 verifications
			// pending)". A record with Valid false still lands in an invalid list whether or not
			// it is verified.
			var totalVerifiedFiles = allVerifications.Count(l => l.Verified);
			var validVerifiedFiles = allVerifications.Where(l => l.Valid && l.SatelliteAssembly == false).ToList();
			var invalidVerifiedFiles = allVerifications.Where(l => l.Valid == false && l.SatelliteAssembly == false).ToList();

			var validSatelliteFiles = allVerifications.Where(l => l.Valid && l.SatelliteAssembly).ToList();
			var invalidSatelliteFiles =  allVerifications.Where(l => l.Valid == false && l.SatelliteAssembly).ToList();

			// The cast to object forces a reference null check; Distinct then collapses
			// certificates that are equal under the certificate type's own equality.
			var verifiedPublicKeys = allVerifications.Select(l => l.Certificate).Where(l => (object)l != null).Distinct().ToList();
			// This sums each record's own duration, so it can exceed the elapsed time when
			// verifications overlap.
			var totalDuration = allVerifications.Sum(l => l.VerificationDuration.TotalMilliseconds);


			AddHeadline(sb, "Digital Signatures Verification Results", addBlankLine: true);
			DumpSummary(sb, totalDuration, allVerifications, totalVerifiedFiles, validVerifiedFiles, invalidVerifiedFiles, validSatelliteFiles, invalidSatelliteFiles);
			DumpVerifiedFilesInformation(sb, invalidVerifiedFiles, "Invalid assemblies");
			DumpVerifiedFilesInformation(sb, invalidSatelliteFiles, "Invalid Satellite assemblies");
			DumpVerifiedFilesInformation(sb, validVerifiedFiles, "Valid assemblies");
			DumpVerifiedFilesInformation(sb, validSatelliteFiles, "Valid Satellite assemblies");
			DumpAllowedPublicKeys(sb);
			DumpVerifiedPublicKeys(sb, verifiedPublicKeys);

			return sb.ToString();
		}

		/// <summary>
		/// The underline has the same length as the text, for example "Summary" gets 7 '='
		/// characters.
		/// </summary>
		private void AddHeadline(StringBuilder sb, string headline, bool addBlankLine = false)
		{
			sb.AppendLine(headline);
			sb.AppendLine(new string('=', headline.Length));
			if (addBlankLine)
			{
				sb.AppendLine();
			}
		}

		private void DumpSummary(StringBuilder sb, double totalDuration, System.Collections.Generic.List<VerificationResult> verifications, int totalVerifiedFiles, System.Collections.Generic.List<VerificationResult> validVerifiedFiles, System.Collections.Generic.List<VerificationResult> invalidVerifiedFiles, System.Collections.Generic.List<VerificationResult> validSatelliteFiles, System.Collections.Generic.List<VerificationResult> invalidSatelliteFiles)
		{
			AddHeadline(sb, $"Summary", addBlankLine: false);
			sb.AppendLine($"Date                           : {DateTime.Now:O}");
			// The store is queried again in DumpAllowedPublicKeys, so this count and that list
			// come from separate calls.
			sb.AppendLine($"Allowed PublicKeys             : {allowedPublicKeysStore.GetAllowedPublicKeys().Count().ToString()}");
			sb.AppendLine($"Total duration                 : {totalDuration.ToString()}ms");
			sb.AppendLine($"Total Assembly Verifications   : {verifications.Count.ToString()} ({(verifications.Count - totalVerifiedFiles).ToString()} verifications pending)");
			sb.AppendLine($"  Invalid Assemblies           : {invalidVerifiedFiles.Count.ToString()}");
			sb.AppendLine($"  Invalid Assemblies Satellite : {invalidSatelliteFiles.Count.ToString()}");
			sb.AppendLine($"  Valid Assemblies             : {validVerifiedFiles.Count.ToString()}");
			sb.AppendLine($"  Valid Assemblies Satellite   : {validSatelliteFiles.Count.ToString()}");
			sb.AppendLine();
		}

		/// <summary>
		/// When the store returns no keys the whole section is skipped, including the store's
		/// VerificationLog even if it has entries.
		/// </summary>
		private void DumpAllowedPublicKeys(StringBuilder sb)
		{
			var allowedPublicKeys = allowedPublicKeysStore.GetAllowedPublicKeys().ToList();
			if (allowedPublicKeys.Count == 0)
			{
				return;
			}

			AddHeadline(sb, $"Allowed Public Keys ({allowedPublicKeys.Count.ToString()})", addBlankLine: false);
			
			foreach (var allowedPublicKey in allowedPublicKeys)
			{
				sb.AppendLine($"Subject     : {allowedPublicKey.Subject}");
				sb.AppendLine($"PublicKey   : {allowedPublicKey.PublicKey}");
				sb.AppendLine();
			}

			if (allowedPublicKeysStore.VerificationLog.Count > 0)
			{
				sb.AppendLine($"Allowed Public Key Store log:");
				foreach (var item in allowedPublicKeysStore.VerificationLog)
				{
					sb.AppendLine($"  {item}");
				}
			}

		}

		/// <summary>
		/// Certificates are sorted by Subject so the section order does not depend on the order of
		/// the input.
		/// </summary>
		private void DumpVerifiedPublicKeys(StringBuilder sb, System.Collections.Generic.List<X509Certificate2> certificates)
		{
			if (certificates.Count == 0)
			{
				return;
			}

			AddHeadline(sb, $"Verified Public Keys ({certificates.Count.ToString()})", addBlankLine: false);

			foreach (var certificate in certificates.OrderBy(l => l.Subject))
			{
				sb.AppendLine($"Subject     : {certificate.Subject}");
				sb.AppendLine($"Issuer      : {certificate.Issuer}");
				sb.AppendLine($"Thumbprint  : {certificate.Thumbprint}");
				sb.AppendLine($"PublicKey   : {certificate.GetPublicKeyString()}");
				sb.AppendLine();
			}
		}

		/// <summary>
		/// Files are sorted by full path. Certificate and hash lines appear only when those values
		/// are present, and the per-file log is printed only for invalid files.
		/// </summary>
		private void DumpVerifiedFilesInformation(StringBuilder sb, System.Collections.Generic.List<VerificationResult> verifications, string headline)
		{
			if (verifications.Count == 0)
			{
				return;
			}

			AddHeadline(sb, $"{headline} ({verifications.Count.ToString()})", addBlankLine: false);

			foreach (var verification in verifications.OrderBy(l => l.FileInfo.FullName))
			{
				sb.AppendLine(verification.FileInfo.FullName);
				sb.AppendLine($"  Valid       : {verification.Valid.ToString()}");
				sb.AppendLine($"  Started     : {verification.VerificationStarted.ToString("O")} (Duration={verification.VerificationDuration.TotalMilliseconds.ToString()}ms)");
				var certificate = verification.Certificate;

				if (certificate != null)
				{
					sb.AppendLine($"  Subject     : {certificate.Subject}");
					sb.AppendLine($"  Issuer      : {certificate.Issuer}");
					sb.AppendLine($"  Thumbprint  : {certificate.Thumbprint}");
					sb.AppendLine($"  PublicKey   : {certificate.GetPublicKeyString()}");
				}

				// The cast to object makes this a reference null check rather than any == overload
				// on the Hash type.
				if ((object)verification.Hash != null)
				{
					sb.AppendLine($"  Hash        : {verification.Hash}");
				}

				if (verification.Valid == false)
				{
					sb.AppendLine($"  Verification log:");
					foreach (var log in verification.VerificationLog)
					{
						sb.AppendLine($"    {log}");
					}
				}

				sb.AppendLine();
			}
		}
	}
}

/*
 * Checks license keys for this library. KeyValidatorProvider hands out one shared
 * LicenseKeyValidator, which decrypts a key with AES-CBC, extracts a platform list, key text and
 * expiry date from the plain text with regular expressions, and records whether the library is
 * unlocked. UnlockFromText converts text to bytes and defers to UnlockFromBytes. Until a key is
 * accepted, CheckValidity still passes for a grace period counted from the validator's
 * construction, and EnsureUnlocked throws once neither an accepted key nor the grace period
 * applies.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v7
{
	internal static class KeyValidatorProvider
	{
		#region | Public Methods |

		internal static IKeyValidator GetValidator()
		{
			return validator;
		}

		#endregion

		#region | Private Fields |

		/// <summary>
		/// Created once when the provider type is initialized, so every caller shares one unlock
		/// state and one grace-period start.
		/// </summary>
		private static readonly IKeyValidator validator = new LicenseKeyValidator();

		#endregion
	}

	internal class LicenseKeyValidator : IKeyValidator
	{
		#region | Constructors |

		public LicenseKeyValidator()
		{
			Unlocked = false;
			licKey = null;
			expires = DateTime.MinValue;
		}

		#endregion

		#region | Public Fields |

		internal static readonly string NotUnlockedMessage;
		internal static readonly string ExpiredMessage;
		internal static readonly string InvalidMessage;
		internal static readonly string PlatformMessage;

		#endregion

		#region | Private Fields |

		private static readonly byte[] licKeyBytes;
		private static readonly byte[] licIv;

		private readonly long seed = IntConstants.ycyr(0);
		private bool unlocked;
		private string licKey;
		private DateTime expires;
		/// <summary>
		/// Captured at construction; CheckValidity measures the grace period from this instant.
		/// </summary>
		private readonly DateTime baseTime = DateTime.UtcNow;
		private int gracePeriodInSeconds = IntConstants.ycyr(1);

		#endregion

		#region | Properties |

		protected int gracePeriod
		{
			get { return gracePeriodInSeconds; }
			private set { gracePeriodInSeconds = value; }
		}

		internal bool Unlocked
		{
			get { return unlocked; }
			private set { unlocked = value; }
		}

		internal string LicKey
		{
			get { return licKey; }
			private set { licKey = value; }
		}

		internal DateTime ExpiryDate
		{
			get { return expires; }
			private set { expires = value; }
		}

		#endregion

		#region | Public Methods |

		/// <summary>
		/// Throws a plain Exception, not one of the Key exception types, when CheckValidity fails.
		/// </summary>
		public void EnsureUnlocked()
		{
			if (CheckValidity() == false)
				throw new Exception(NotUnlockedMessage);
		}

		/// <summary>
		/// A BinaryString conversion failure becomes KeyInvalidException before any decryption is
		/// attempted.
		/// </summary>
		public void UnlockFromText(string key)
		{
			byte[] bkey;
			try
			{
				bkey = BinaryString.GetBytes(key);
			}
			catch (Exception)
			{
				throw new KeyInvalidException(InvalidMessage);
			}
			UnlockFromBytes(bkey);
		}

		/// <summary>
		/// Clears Unlocked first, so a failed attempt also drops an earlier unlock. A decryption
		/// failure becomes KeyInvalidException and an expired license rethrows KeyExpiredException.
		/// Any other validation failure, including a wrong platform, returns normally with Unlocked
		/// left false.
		/// </summary>
		public void UnlockFromBytes(byte[] key)
		{
			Unlocked = false;
			string plain;
			try
			{
				plain = DecryptPayload(key, licKeyBytes, licIv);
			}
			catch (Exception)
			{
				throw new KeyInvalidException(InvalidMessage);
			}

			try
			{
				// this will throw an exception if the license is invalid, expired or not for this platform
				ValidateLicense(plain);
				Unlocked = true;
			}
			catch (KeyExpiredException)
			{
				Unlocked = false;
				throw; // throw KeyExpiredException for later distinction
			}
			catch (Exception)
			{
				Unlocked = false;
			}
		}

		/// <summary>
		/// Sets Unlocked only when key equals a stored resource string; any other key leaves the
		/// state unchanged, and a null key throws NullReferenceException.
		/// </summary>
		public void ActivateWithCode(string key)
		{
			if (key.Equals(ResourceStrings.LookupString(33123)))
				Unlocked = true;
		}

		/// <summary>
		/// Once unlocked, this always returns true. Otherwise it returns true only while now lies
		/// between baseTime and baseTime plus gracePeriod seconds. Say gracePeriod were 60: a call
		/// 30 s after construction returns true, one at 61 s returns false, and a clock set earlier
		/// than baseTime returns false.
		/// </summary>
		public bool CheckValidity()
		{
			if (Unlocked)
				return true;

			DateTime now = DateTime.UtcNow;

			if (now < baseTime) // if clock is set back in time the grace period is over
				return false;
			if (now <= baseTime.AddSeconds(gracePeriod))
				return true;

			return false;
		}
		#endregion

		#region | Private Methods |

		/// <summary>
		/// Resets ExpiryDate first, so the MinValue check below catches a date that was never
		/// parsed. Failures are reported in a fixed order: invalid key, then expiry, then wrong
		/// platform.
		/// </summary>
		private void ValidateLicense(string plain)
		{
			string thisPlatform = ResourceStrings.LookupString(33156);
			string[] platforms = null;
			ExpiryDate = DateTime.MinValue;

			try
			{
				Regex r = new Regex(ResourceStrings.LookupString(33163));
				Match m = r.Match(plain);
				// Two substrings are removed from the platform group, and the rest is split on a
				// separator character into entries, dropping empty ones.
				platforms = m.Groups[ResourceStrings.LookupString(33257)].Value.Replace(ResourceStrings.LookupString(33266), "").Replace(ResourceStrings.LookupString(33268), "").Split(new char[] { (char)IntConstants.ycyr(4) }, StringSplitOptions.RemoveEmptyEntries);

				r = new Regex(ResourceStrings.LookupString(33279));
				m = r.Match(plain);
				// When a pattern doesn't match, the group value is an empty string rather than
				// null; for the date, DateTime.Parse then throws and the catch below reports an
				// invalid key.
				LicKey = m.Groups[ResourceStrings.LookupString(33270)].Value.Trim(new char[] { (char)IntConstants.ycyr(6), (char)IntConstants.ycyr(7) });

				r = new Regex(ResourceStrings.LookupString(33205));
				m = r.Match(plain);
				ExpiryDate = DateTime.Parse(m.Groups[ResourceStrings.LookupString(33246)].Value.Trim(new char[] { (char)IntConstants.ycyr(6), (char)IntConstants.ycyr(7) }));
			}
			catch (Exception)
			{
				throw new KeyInvalidException(InvalidMessage);
			}

			if (platforms == null || ExpiryDate == DateTime.MinValue || LicKey == null)
				throw new KeyInvalidException(InvalidMessage);

			// GetFreeTrialDays(seed) yields a fixed reference time, and a license whose ExpiryDate
			// is earlier than it counts as expired.
			if (GetFreeTrialDays(seed) > ExpiryDate) // license file expired
				throw new KeyExpiredException(ExpiredMessage);

			if (!platforms.Contains(thisPlatform)) // license is for wrong platform
				throw new KeyPlatformException(PlatformMessage);
		}

		/// <summary>
		/// Decrypts with AES in CBC mode with PKCS7 padding and reads the output through
		/// StreamReader, which uses UTF-8 unless a byte order mark says otherwise. A bad key or IV
		/// length, or a padding error, throws, and UnlockFromBytes turns that into
		/// KeyInvalidException.
		/// </summary>
		internal static string DecryptPayload(byte[] cipherText, byte[] Key, byte[] IV)
		{
			// Declare the string used to hold
			// the decrypted text.
			string plaintext;

			// Create an Aes object
			// with the specified key and IV.
			using (Aes aesAlg = Aes.Create())
			{
				aesAlg.Key = Key;
				aesAlg.IV = IV;
				aesAlg.Mode = CipherMode.CBC;
				aesAlg.Padding = PaddingMode.PKCS7;

				// Create a decrytor to perform the stream transform.
				using (ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV))

				// Create the streams used for decryption. 
				using (MemoryStream msDecrypt = new MemoryStream(cipherText))
				using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
				using (StreamReader srDecrypt = new StreamReader(csDecrypt))
					// Read the decrypted bytes from the decrypting stream
					// and place them in a string.
					plaintext = srDecrypt.ReadToEnd();
			}

			return plaintext;
		}

		/// <summary>
		/// Treats ticks as a count of seconds added to midnight UTC on January 1 of a configured
		/// year, then converts to local time for comparison with ExpiryDate.
		/// </summary>
		private static DateTime GetFreeTrialDays(long ticks)
		{
			DateTime time = new DateTime(IntConstants.ycyr(8), 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
			time = time.AddSeconds(ticks);
			return time.ToLocalTime();
		}

		#endregion
	}
}

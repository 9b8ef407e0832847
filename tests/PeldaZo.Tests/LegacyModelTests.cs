/*
 * Checks the legacy fob and user models directly, with no database: which factory builds which fob
 * type, how a 64-bit key ID splits into its parts and back, how a full name splits into first and
 * last names, and how a fob keeps its last upload time as its settings are set and cleared.
 */
using System;
using PeldaZo.AutoTraq.DBO;
using PeldaZo.AutoTraq.Import.DBO;
using PeldaZo.DBO.Factories;
using PeldaZo.DBO.Fobs;
using PeldaZo.Fobs.DBO;
using Xunit;

namespace PeldaZo.Tests
{
	public class LegacyModelTests
	{
		// Key code 0x01020304, type 2 (zone), index 5, distributor 0x0107.
		private const long ZoneKeyID = 0x0107_0502_01020304;

		[Fact]
		public void LegacyFactoryMakesRouteAndZoneKeysAndLeavesOtherTypesToTheDefault()
		{
			var distributor = DistributorFactory.Instance.DistributorFrom(7);
			// Route and zone types get the legacy class; type 9 falls through to the default
			// FobInfo with its type number intact.
			Assert.IsType<LegacyFobInformation>(LegacyFobFactory.Instance.CreateFobInfo(distributor, FobTypeFactory.AutoTraqRoute, 1, 0));
			Assert.IsType<LegacyFobInformation>(LegacyFobFactory.Instance.CreateFobInfo(distributor, FobTypeFactory.AutoTraqZone, 1, 0));
			var other = LegacyFobFactory.Instance.CreateFobInfo(distributor, DefaultFobTypeFactory.Instance.FobTypeFrom(9), 1, 0);
			Assert.IsType<FobInfo>(other);
			Assert.Equal(9, other.FobType.TypeNumber);
		}

		[Fact]
		public void KeyIDDecodesToCodeTypeIndexAndDistributor()
		{
			// BitConverter lays the bytes out in machine order, so on a little-endian machine
			// bytes[4] is the type byte 2 from the ID.
			byte[] bytes = BitConverter.GetBytes(ZoneKeyID);
			var fob = LegacyFobFactory.Instance.FobInfoFromBytes(bytes, DefaultFobTypeFactory.Instance.FobTypeFrom(bytes[4]));

			Assert.IsType<LegacyFobInformation>(fob);
			Assert.Equal(0, fob.FobType.CompareTo(FobTypeFactory.AutoTraqZone));
			Assert.Equal(0x01020304, fob.KeyCode);
			Assert.Equal(5, fob.KeyIndex);
			Assert.Equal(0x0107, fob.Distributor.DistributorNumber);
			// GenerateUniqueKey rebuilds the same ID from the decoded parts, so decoding and
			// encoding undo each other for this key.
			Assert.Equal(ZoneKeyID, LegacyFobFactory.Instance.GenerateUniqueKey(fob.Distributor, fob.FobType, fob.KeyCode, fob.KeyIndex));
		}

		[Theory]
		[InlineData("mary ann smith", "Mary Ann", "Smith", "Mary Ann Smith")]
		[InlineData("cher", "Cher", "", "Cher")]
		[InlineData("  ", "", "", "")]
		public void FullNameIsSplitIntoCapitalizedFirstAndLastNames(string fullName, string first, string last, string joined)
		{
			// User and supervisor classes get the same input and must split it alike; text of only
			// spaces gives empty parts.
			var user = new LegacyUserInformation(1);
			user.SetFullName(fullName);
			Assert.Equal(new[] { first, last, joined }, new[] { user.FirstName, user.LastName, user.GetFullName() });

			var supervisor = new LegacySupervisorInformation(2);
			supervisor.SetFullName(fullName);
			Assert.Equal(new[] { first, last, joined }, new[] { supervisor.FirstName, supervisor.LastName, supervisor.GetFullName() });
		}

		[Fact]
		public void FobSettingsCarryTheirAppliedDateToTheKey()
		{
			var fob = (LegacyFobInformation)LegacyFobFactory.Instance.CreateFobInfo(
				DistributorFactory.Instance.DistributorFrom(1), FobTypeFactory.AutoTraqRoute, 42, 0);
			var factory = DefaultAutoTraqFobSettingsFactory.Instance;
			var settings = factory.CreateFobSettings(Guid.NewGuid(), fob, DateTimeOffset.Now, null, null, 3, null,
				DefaultFobConstraintsModeFactory.Instance.TotalAccesses, 10, 6, 18, 30, 0x7F);
			var applied = new DateTimeOffset(2001, 2, 3, 4, 5, 6, TimeSpan.Zero);
			factory.MarkFobSettingsApplied(settings, applied, applied);

			fob.FobSettings = settings;
			Assert.Same(settings, fob.FobSettings);
			// Setting settings copies their applied date into LastUploadedConstraintsTime, and
			// clearing them to null leaves that time as it was.
			Assert.Equal(applied, fob.LastUploadedConstraintsTime);

			fob.FobSettings = null;
			Assert.Null(fob.FobSettings);
			Assert.Equal(applied, fob.LastUploadedConstraintsTime);
		}
	}
}

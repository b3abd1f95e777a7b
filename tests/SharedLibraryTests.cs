/*
 * Checks shared library code: loading the installed dat file and rejecting one that breaks its
 * schema, comparing lists with SameElements, and reading preferences back from the current user's
 * registry. A subclass gives a new PreferencesData for each read, so a read shows what is stored
 * now, and the test removes the values it wrote.
 */
using System;
using System.IO;
using System.Linq;
using DatFile;
using Microsoft.Win32;
using SyreZa;
using Xunit;

namespace Tests
{
   public class SharedLibraryTests
   {
      /// <summary>A new PreferencesData each time, reading what is stored now.</summary>
      class FreshPreferences : PreferencesData
      {
      }

      [Fact]
      public void InstalledDatFileIsLoaded()
      {
         // Load without a path reads the installed dat file into the static DatFile.
         DatFileLoader.Load();
         SystemData system = DatFileLoader.DatFile.System.Single();
         Assert.Contains("PA-DEMO-0001", system.Items.OfType<string>());
         DatFile.PowerUsage ac = system.Items.OfType<DatFile.OperatingSystem>().Single().PowerUsage
            .Single(pu => pu.planName == PlanName.Balanced && pu.powerSource == PowerSourceName.AC);
         Assert.Equal(9000, ac.idleConsumption);
         Assert.Equal(@"PCI\VEN_8086&DEV_4238", ac.Card[0].Radio[0].deviceId);

         // The order of the elements does not matter, null counts as empty, and lists with
         // different counts differ.
         Assert.True(DatFileLoader.SameElements(new[] { "1", "2" }, new[] { "2", "1" }));
         Assert.True(DatFileLoader.SameElements(null, new string[0]));
         Assert.False(DatFileLoader.SameElements(new[] { "1" }, new[] { "1", "2" }));
      }

      [Fact]
      public void DatFileBreakingTheSchemaIsRefused()
      {
         string bad = Path.GetTempFileName();
         // Turbo is not a plan name the schema allows.
         File.WriteAllText(bad, File.ReadAllText(Path.Combine(Utils.InstallDir, DatFileLoader.DatFileName)).Replace("planName=\"Balanced\"", "planName=\"Turbo\""));
         try
         {
            Assert.Throws<DATFileValidationFailedException>(() => DatFileLoader.Load(bad));
            // A refused file leaves no dat file loaded, not the one loaded before.
            Assert.Null(DatFileLoader.DatFile);
         }
         finally
         {
            File.Delete(bad);
         }
      }

      [Fact]
      public void PreferenceIsReadBackAndBadValuesFallBack()
      {
         PreferencesData prefs = new FreshPreferences();
         try
         {
            prefs.CostPerkWh.Value = 0.25;
            Assert.Equal(0.25, new FreshPreferences().CostPerkWh.Value);

            prefs.HKCUPreferencesKey.SetValue(prefs.HoursPerDay.Name, "eight");
            // An unparsable value falls back to 8.
            Assert.Equal(8, new FreshPreferences().HoursPerDay.Value);
            // Out of range falls back to the default rather than being clamped.
            prefs.HKCUPreferencesKey.SetValue(prefs.CostPerkWh.Name, "-1");
            // 0.12 is what the cost falls back to.
            Assert.Equal(0.12, new FreshPreferences().CostPerkWh.Value);
         }
         finally
         {
            // Passing false means no exception when a value is already gone.
            prefs.HKCUPreferencesKey.DeleteValue(prefs.CostPerkWh.Name, false);
            prefs.HKCUPreferencesKey.DeleteValue(prefs.HoursPerDay.Name, false);
         }
      }
   }
}

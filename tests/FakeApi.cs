using System.Collections.Generic;

namespace HistoricalDataFile.Tests
{
   /// <summary>
   /// The device list that the historical data tests open the store with. Each step of State adds
   /// one more device to the three it starts with.
   /// </summary>
   static class FakeApi {
      public static int State;

      public static List<string> GetSupportedDevices() {
         List<string> devices = new List<string>();
         for (int i = 1; i <= 3 + State; i++)
            devices.Add("FakeDevice" + i);
         return devices;
      }
   }
}

/*
 * Simulates Bluetooth LE discovery without hardware. The constructor prebuilds a fixed list of
 * mock products from the three factories. StartScan runs a background loop that moves them one at
 * a time into the public BleProductList and raises BleProductListChanged after each addition. The
 * scan loop and Clear both lock on BleProductList, and StopScan ends the loop only by clearing the
 * flag it polls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ComLib.Mock
{
    public class MockBleProductManager : IBleProductManager
    {
        /// <summary>
        /// Both events start with an empty handler, so Invoke needs no null check.
        /// </summary>
        public event EventHandler BleProductListChanged = delegate { };
        public event EventHandler<EventArgs> BluetoothStateChanged = delegate { };

        private bool scanStarted;
        private Task scanTask;
        /// <summary>
        /// Holds products in reveal order: all GAM mocks, then NURS, then BOB. The scan copies them
        /// by index.
        /// </summary>
        private readonly IList<IBleProduct> preparedBleProductList;

        public IList<IBleProduct> BleProductList { get; private set; }

        public bool IsScanning => scanStarted;

        public MockBleProductManager(int gamCount, int nursCount = 0, int bobCount = 0)
        {
            BleProductList = new List<IBleProduct>();
            preparedBleProductList = new List<IBleProduct>();

            for (var i = 0; i < gamCount; i++)
            {
                // For gamCount 4: index 0 is manual, 1 is auto, 2 is auto with access code
                // "123456", and 3 is auto. Index 2 is tested before the even check, so it is the
                // only GAM that gets a code.
                if (i == 2)
                {
                    preparedBleProductList.Add(ProductGAMMockFactory.CreateAutoGAMMock($"Duofresh_{i}", $"DuoFresh_012345678{i}", i, "123456"));
                }
                else if (i % 2 == 0)
                {
                    preparedBleProductList.Add(ProductGAMMockFactory.CreateManualGAMMock($"Duofresh_{i}", $"DuoFresh_012345678{i}", i, null));
                }
                else
                {
                    preparedBleProductList.Add(ProductGAMMockFactory.CreateAutoGAMMock($"Duofresh_{i}", $"Duofresh_012345678{i}", i, null));
                }
            }

            for (var i = 0; i < nursCount; i++)
            {
                // Odd indexes get access code "123456" and even ones get none; the BOB loop below
                // follows the same rule.
                preparedBleProductList.Add(ProductNURSMockFactory.CreateMock($"NURS_{i}", $"NURSSerial_01234567{i}", i, i % 2 == 1 ? "123456" : null));
            }

            for (var i = 0; i < bobCount; i++)
            {
                preparedBleProductList.Add(ProductBOBMockFactory.CreateMock($"BOB_{i}", $"BOBSerial_01234567{i}", i, i % 2 == 1 ? "123456" : null));
            }
        }

        public bool IsBluetoothDisabled => false;
        public bool IsBluetoothEnabled => true;

        public void Clear()
        {
            lock (BleProductList)
            {
                BleProductList.Clear();
                BleProductListChanged.Invoke(this, EventArgs.Empty);
            }
        }

        public void StartScan()
        {
            if (!scanStarted)
            {
                scanStarted = true;
                // The flag guard keeps a second call from starting another loop while one is
                // running.
                scanTask = Task.Factory.StartNew(ScanAction, System.Threading.CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
        }

        public void StopScan()
        {
            // The loop sees the false flag on its next pass and exits; the task is not awaited.
            scanStarted = false;
            scanTask = null;
        }

        private void ScanAction()
        {
            while (scanStarted)
            {
                Task.Delay(50).Wait();

                lock (BleProductList)
                {
                    // BleProductList.Count is the index of the next prepared product, so each 50
                    // ms tick reveals one, in order. After Clear the count drops to 0, and a
                    // running scan re-adds the products from the start. Once all are shown, the
                    // loop keeps polling without changes.
                    if (BleProductList.Count < preparedBleProductList.Count)
                    {
                        BleProductList.Add(preparedBleProductList[BleProductList.Count]);
                        BleProductListChanged.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
    }
}

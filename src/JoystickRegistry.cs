/*
 * Remembers id assignments so a joystick that leaves and returns can get its former rewiredId and
 * inputManagerId back. Each JoystickRecord stores the ids together with the instance GUID,
 * hardware hash and element counts of the device they came from. The manager calls AddOrUpdate
 * whenever it assigns ids, and FindMatches when a new device has none. AddOrUpdate leaves at most
 * one record with a given device's rewiredId and instance GUID.
 */
using System.Collections.Generic; //required

internal partial class JoystickInputManager : Rewired.PlatformInputManager {
    private class JoystickRegistry {
        public class JoystickRecord {
            public int rewiredId2;
            public System.Guid instanceGuid2;
            public System.Guid hardwareHash;
            
            // Device specific
            public int inputManagerId2;
            public int hardwareAxisCount;
            public int hardwareButtonCount;
            public int hardwareHatCount;

            /// <summary>
            /// A matching rewiredId is enough on its own and is checked before the counts.
            /// Otherwise the axis, button and hat counts must agree, and then the chosen key must
            /// match. An undefined matchKind throws.
            /// </summary>
            public bool Matches(JoystickInputManager.JoystickDevice device, JoystickMatchKind matchKind) {

                if (device.rewiredId == rewiredId2) return true;
                if (hardwareAxisCount != device.hardwareAxisCount) return false;
                if (hardwareButtonCount != device.hardwareButtonCount) return false;
                if (hardwareHatCount != device.hardwareHatCount) return false;

                switch(matchKind) {
                    case JoystickMatchKind.ByInstanceGuid: return instanceGuid2 == device.deviceInstanceGuid;
                    case JoystickMatchKind.ByHardwareHash: return hardwareHash == device.hardwareHashGuid;
                    default: throw new System.ArgumentOutOfRangeException("matchKind");
                }
            }
        }

        public enum JoystickMatchKind {
            ByInstanceGuid,
            ByHardwareHash
        }

        //----------------
        private System.Collections.Generic.List<JoystickRecord> records;

        //----------------
        public
            JoystickRegistry() {
            records = new System.Collections.Generic.List<JoystickRecord>();
        }

        /// <summary>
        /// Updates the first record that matches the device by instance GUID or by rewiredId,
        /// overwriting every field; otherwise it appends a new record. Either way, other records
        /// with the same rewiredId or instance GUID are removed.
        /// </summary>
        public void AddOrUpdate(JoystickInputManager.JoystickDevice device) {
            if (device == null) return;

            int counter = records.Count;
            for (int i = 0; i < counter; i++) {
                if (records[i].Matches(device, JoystickMatchKind.ByInstanceGuid)) {
                    records[i].rewiredId2 = device.rewiredId;
                    records[i].instanceGuid2 = device.deviceInstanceGuid;
                    records[i].hardwareHash = device.hardwareHashGuid;

                    // Refresh
                    records[i].inputManagerId2 = device.inputManagerId;
                    records[i].hardwareAxisCount = device.hardwareAxisCount;
                    records[i].hardwareButtonCount = device.hardwareButtonCount;
                    records[i].hardwareHatCount = device.hardwareHatCount;
                    RemoveDuplicates(device.rewiredId, device.deviceInstanceGuid, i);
                    return;
                }
            }

            records.Add(
                new JoystickRecord() {
                    rewiredId2 = device.rewiredId,
                    instanceGuid2 = device.deviceInstanceGuid,
                    hardwareHash = device.hardwareHashGuid,

                    //device specific
                    inputManagerId2 = device.inputManagerId,
                    hardwareAxisCount = device.hardwareAxisCount,
                    hardwareButtonCount = device.hardwareButtonCount,
                    hardwareHatCount = device.hardwareHatCount,
                }
            );

            RemoveDuplicates(device.rewiredId, device.deviceInstanceGuid, records.Count - 1);
        }

        /// <summary>
        /// Lazy: records are tested only as the caller enumerates, and the record count is fixed
        /// when enumeration starts.
        /// </summary>
        public System.Collections.Generic.IEnumerable<JoystickRecord> FindMatches(JoystickInputManager.JoystickDevice device, JoystickMatchKind matchKind) {
            int counter = records.Count;
            for (int i = 0; i < counter; i++) {
                if (records[i].Matches(device, matchKind)) {
                    yield return records[i];
                }
            }
        }

        //----------------

        private void RemoveDuplicates(int rewiredId, System.Guid instanceGuid, int keepIndex) {
            // Walks backward so each RemoveAt shifts only indices already visited, which keeps
            // both the loop and keepIndex valid.
            int counter = records.Count-1;
            for (int i = counter; i >= 0; i--) {
                if(i != keepIndex) {
                    if(records[i].rewiredId2 == rewiredId || records[i].instanceGuid2 == instanceGuid) {
                        records.RemoveAt(i);
                    }
                }
            }
        }
    }
}

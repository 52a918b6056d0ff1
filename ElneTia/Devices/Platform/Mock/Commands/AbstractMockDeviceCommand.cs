/*
 * Mock device commands track their own changes: each setter goes through AssignProperty, which
 * records the property name in UpdatedPropertyNames only when the value really differs. CopyFrom
 * later copies just those recorded properties onto another object by name through reflection, then
 * clears the list, so each change is applied once. Do<T> appends an action carrying the command's
 * FriendlyId to its Actions and returns the command for chaining. ToMessage serializes a command
 * to JSON together with its runtime type. The empty action classes differ only by type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace ElneTia.Devices.Platform.Mock.Commands
{
    public abstract class AbstractMockDeviceCommand
    {
        private string _friendlyId;
        public string FriendlyId { get => _friendlyId; set => AssignProperty(ref _friendlyId, value); }

        /// <summary>
        /// Uses static object.Equals, so two nulls count as equal and nothing is recorded.
        /// CallerMemberName fills propertyName with the calling property's name. A name is appended
        /// on every real change, so setting FriendlyId to "a" and then to "b" lists it twice.
        /// </summary>
        protected bool AssignProperty<TProperty>(ref TProperty field, TProperty value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return false;
            }
            field = value;
            UpdatedPropertyNames.Add(propertyName);
            return true;
        }

        public List<string> UpdatedPropertyNames = new List<string>();
    }

    public class Discover : MockDeviceAction { }
    public class Lost : MockDeviceAction { }
    public class Connecting : MockDeviceAction { }
    public class Connected : MockDeviceAction { }
    public class Disconnecting : MockDeviceAction { }
    public class Disconnected : MockDeviceAction { }
    public class Interrupted : MockDeviceAction { }

    public static class DeviceCommandExtensions
    {
        public static string ToMessage(this AbstractMockDeviceCommand command)
        {
            return JsonConvert.SerializeObject(new MockDeviceCommandWrapper()
            {
                CommandType = command.GetType(),
                Command = command
            });
        }


        /// <summary>
        /// Each call adds one action, so cmd.Do&lt;Connecting&gt;().Do&lt;Connected&gt;() leaves
        /// two wrapped actions in that order. Both carry cmd's FriendlyId as it was when each call
        /// was made.
        /// </summary>
        public static MockDeviceCommand Do<T>(this MockDeviceCommand cmd) where T : MockDeviceAction, new()
        {
            var obj = new T { FriendlyId = cmd.FriendlyId };
            cmd.Actions.Add(new MockDeviceCommandWrapper(obj));
            return cmd;
        }

        /// <summary>
        /// Only properties named in the source's UpdatedPropertyNames are copied. Each is matched
        /// to the target by name and written only if the target property has a setter; names
        /// missing on the target are skipped silently. The list is cleared afterwards, so a second
        /// call copies nothing until a setter records a new change.
        /// </summary>
        public static T1 CopyFrom<T1, T2>(this T1 obj, T2 otherObject) where T1 : class where T2 : MockDeviceCommand
        {
            var thisProperties = otherObject.GetType().GetRuntimeProperties().ToArray();
            var action = obj.GetType().GetRuntimeProperties().ToArray();
            foreach (var property in thisProperties)
            {
                if (!otherObject.UpdatedPropertyNames.Contains(property.Name))
                    continue;
                var otherProperty = action.FirstOrDefault(x => x.Name == property.Name);
                if (otherProperty != null && otherProperty.CanWrite)
                {
                    otherProperty.SetValue(obj, property.GetValue(otherObject, null), null);
                }
            }
            otherObject.UpdatedPropertyNames.Clear();

            return obj;
        }
    }

    public class MockCadenceDeviceCommand : MockDeviceCommand
    {
        private int _cadence;
        public int Cadence { get => _cadence; set => AssignProperty(ref _cadence, value); }

        public MockCadenceDeviceCommand(string friendlyId, int cadence)
        {
            if (string.IsNullOrEmpty(friendlyId))
            {
                throw new ArgumentNullException(nameof(friendlyId), "Mock devices must have a unique ID");
            }

            // Setting these through AssignProperty marks both as changed (a default cadence is
            // recorded explicitly), so the first copy applies them.
            FriendlyId = friendlyId;
            Cadence = cadence;
            // With cadence 0 the field already holds 0, so AssignProperty returns false and
            // records nothing; the name is therefore added here.
            if (!UpdatedPropertyNames.Contains(nameof(Cadence)))
            {
                UpdatedPropertyNames.Add(nameof(Cadence));
            }
        }
    }

    public class MockDeviceAction : AbstractMockDeviceCommand
    {
    }

    public class MockDeviceCommand : AbstractMockDeviceCommand
    {
        public List<MockDeviceCommandWrapper> Actions = new List<MockDeviceCommandWrapper>();
    }
}

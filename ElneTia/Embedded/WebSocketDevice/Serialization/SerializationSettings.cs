/*
 * Builds one JsonSerializerSettings instance with the command and trainer-mode converters
 * registered, so commands read with it are created through the kernel.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using Ninject;
using ElneTia.Embedded.WebSocketDevice.Commands;

namespace ElneTia.Embedded.WebSocketDevice.Serialization
{
    public class SerializationSettings
    {
        public JsonSerializerSettings Get { get; } = new JsonSerializerSettings();

        public SerializationSettings([NotNull]IKernel kernel)
        {
            Get.Converters.Add(new SocketCommandJsonConverter(kernel));
            Get.Converters.Add(new TrainerModeJsonConverter());
        }
    }
}

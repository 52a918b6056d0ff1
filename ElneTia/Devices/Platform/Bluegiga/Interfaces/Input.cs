/*
 * Commands understood by the Bluegiga layer, covering connecting device kinds, disconnecting,
 * trainer settings and control actions. COMMAND_MIN (0) and COMMAND_TYPE_LENGTH bracket the real
 * commands.
 */
namespace ElneTia.Devices.Platform.Bluegiga.Interfaces
{
    public enum Input
    {
        COMMAND_MIN,
        CONNECT_HR,
        CONNECT_SC,
        CONNECT_PW,
        CONNECT_KICKR,
        CONNECT_INRIDE,
        CONNECT_STAGE_ONE,
        DISCONNECT,
        SET_WHEEL_CIRC,
        SET_MODE,
        SET_LOAD,
        SET_GRADE,
        SET_LEVEL,
        QUIT,
        SET_KINETIC_PRO_FLYWHEEL,
        GET_NAME,
        INIT_SPINDOWN,
        SET_BRAKE_RESISTANCE,
        MANUAL_ZERO,
        SET_LOG_LEVEL,
        PRESS_SHIFT,
        CONNECT_EMOTION,
        SEND_BEAT,

        /// <summary>
        /// Equals 23, the count of members declared before it, so it can size per-command tables.
        /// </summary>
        COMMAND_TYPE_LENGTH
    }
}

/*
 * Defines the result codes returned by the board library and a bit set of I/O configuration types.
 */
namespace Fenbeno.RTBBLib.Wrapper
{
	/// <summary>
	/// Zero means success; each failure is a distinct negative value from -1 to -45.
	/// </summary>
	public enum RT_ERROR_CODE : int
	{
		_RT_BB_SUCCESS					= 0,
		_RT_BB_BAD_PARAMETER			= -1,
		_RT_BB_HARDWARE_NOT_FOUND		= -2,
		_RT_BB_SLAVE_DEVICE_NOT_FOUND	= -3,
		_RT_BB_TRANSACTION_FAILED		= -4,
		_RT_BB_SLAVE_OPENNING_FOR_WRITE_FAILED = -5,
		_RT_BB_SLAVE_OPENNING_FOR_READ_FAILED = -6,
		_RT_BB_SENDING_MEMORY_ADDRESS_FAILED = -7,
		_RT_BB_SENDING_DATA_FAILED		= -8,
		_RT_BB_NOT_IMPLEMENTED			= -9,
		_RT_BB_NO_ACK					= -10,
		_RT_BB_DEVICE_BUSY				= -11,
		_RT_BB_MEMORY_ERROR				= -12,
		_RT_BB_UNKNOWN_ERROR			= -13,
		_RT_BB_BUS_TIMEOUT				= -14,
		_RT_BB_IDLE						= -15,
		_RT_BB_NO_DATA					= -16,
		_RT_BB_BUFFER_OVERFLOW			= -17,
		_RT_BB_HARDWARE_NOT_SUPPORT		= -18,
		_RT_BB_MEMORY_ACCESS_ERROR		= -19,
		_RT_BB_GSMW_PIN_MASK_ERROR      = -20,
		_RT_BB_SVI2_TIMEOUT				= -21,
		_RT_BB_SVI2_NO_POWER_OK			= -22,
		_RT_BB_SVI2_ALREADY_BOOTUP		= -23,
		_RT_BB_SVI2_ALREADY_POWEROFF	= -24,
		_RT_BB_USB_COMMUNICATION_FAILED = -25,
		_RT_BB_NOT_FOUND				= -26,
		_RT_BB_UTILITIES_VERSION_INVALID= -27,
		_RT_BB_UTILITIES_FILE_INVALID	= -28,
		_RT_BB_NOMEM					= -29,
		_RT_BB_RESOURCE_NOT_FOUND		= -30,
		_RT_BB_DEV_ALREADY_EXIST		= -31,
		_RT_BB_OPS_ABSENCE				= -32,
		_RT_BB_NOT_SUPPORTED_FORMAT		= -33,
		_RT_BB_INVALID					= -34,
		_RT_BB_OPERATION_NOT_PERMITTED	= -35,
		_RT_BB_REMAIN_TO_TRANSFER		= -36,
		_RT_BB_OVERFLOW_R2T				= -37,
		_RT_BB_PARITY_ERROR				= -38,
		_RT_BB_FRAME_CHECK_SEQ_ERROR	= -39,
		_RT_BB_HARDWARE_CHECK_ERROR		= -40,
		_RT_BB_SPMI_BUS_PARK_FAIL		= -41,
		_RT_BB_ARBITRATION_LOST			= -42,
		_RT_BB_SPMI_FPGA_RX_OVERRUN		= -43,
		_RT_BB_I3C_IBI_NOT_RECEVIED		= -44,
		_RT_BB_I3C_PEC_SHOULD_NOT_EN	= -45,

		/// <summary>
		/// Equals the count of failure codes, -1 through -45, and is not a result code itself.
		/// </summary>
		_RT_BB_ERROR_NUMBER				= 45,
		// The names Fenbeno.RTBBLib uses (as ReturnErrorCode).
		RT_BB_SUCCESS					= _RT_BB_SUCCESS,
		RT_BB_BAD_PARAMETER				= _RT_BB_BAD_PARAMETER,
		RT_BB_NO_DATA					= _RT_BB_NO_DATA,
	};
	/// <summary>
	/// Each member is a single bit, so members combine with bitwise OR: I2C (1) with GPIO (4) gives
	/// 5, and ADC alone is 128.
	/// </summary>
	public enum RT_IOCONFIG_TYPE : int
	{
		RT_IOCONFIG_TYPE_I2C		= 1 << 0,
		RT_IOCONFIG_TYPE_SPI		= 1 << 1,
		RT_IOCONFIG_TYPE_GPIO		= 1 << 2,
		RT_IOCONFIG_TYPE_PWM		= 1 << 3,
		RT_IOCONFIG_TYPE_GSOW		= 1 << 4,
		RT_IOCONFIG_TYPE_GSMW		= 1 << 5,
		RT_IOCONFIG_TYPE_DAC		= 1 << 6,
		RT_IOCONFIG_TYPE_ADC		= 1 << 7,
	};
}

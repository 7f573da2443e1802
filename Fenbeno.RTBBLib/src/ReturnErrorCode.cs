// The wrapper's status codes, under the name this library uses: (int)ReturnErrorCode.RT_BB_SUCCESS.
global using ReturnErrorCode = Fenbeno.RTBBLib.Wrapper.RT_ERROR_CODE;

/*
 * Lazily creates one shared AxCode instance. CallMethod invokes a function on a Flash player
 * control by serialising the method name and arguments to XML with FlashMethodCall and passing
 * that string to FlashMethod_CallFunction.
 */
using System;

using f_in_box__lib;
using R3.Avalanche.Utils;


namespace R3.Avalanche.Apps
{
    public static class FlashUtils
    {
        private static AxCode defaultFlashProvider;
        public static AxCode DefaultFlashProvider
        {
            get
            {
                // Created on the first read; every later read returns that same instance.
                if (defaultFlashProvider == null) { defaultFlashProvider = new AxCode(); }
                return defaultFlashProvider;
            }//end get

        }//end property DefaultFlashProvider
        public static void CallMethod(f_in_box__control player, string methodName, params Object[] arguments)
        {
            FlashMethodCall invocation = new FlashMethodCall(methodName, arguments);
			string methodCallXml = invocation.ToXml();
			player.FlashMethod_CallFunction(methodCallXml);
        }//end method CallMethod
    }//end public static class FlashUtils
}//end namespace R3.Avalanche.Apps

/*
 * Builds the injector that matches an InjectorType value, passing along the initialization
 * parameters. It returns null for any value without a case.
 */
using System.Collections.Generic;

namespace injector
{
    public static class InjectorFactory
    {
        public static iInjector CreateInjector(List<AsyncClient.DataTypes.Full.InitParam> initParams, InjectorType type)
        {
            iInjector newInjector = null;

            switch ((int)type)
            {
                case (int)InjectorType.ESWrapper:
                    {
                        newInjector = new eswrapper.ESWrapper(initParams);
                        break;
                    }
                case (int)InjectorType.SQLWrapper:
                    {
                        newInjector = new sqlwrapper.SQLWrapper(initParams);
                        break;
                    }
                // The value 2 is the one that Microsoft365 has in InjectorType.
                case 2:
                    {
                        newInjector = new eswrapper.O365Wrapper(initParams);
                        break;
                    }
            }


            // Still null if no case matched.
            return newInjector;
        }
    }
}

/*
 * Registers UpdateOrder as a service operation whose DoProcess always throws
 * NotImplementedException.
 */
using System;
using Milerel.DataServices.Common.Interfaces;
using Milerel.Logging;
using IBusinessObjectCollection = TIMSS.API.Core.IBusinessObjectCollection;
using Milerel.Persistence;

namespace Milerel.DataServices.Business.Generated.OBNORA.ServiceOperations {

    internal class UpdateOrder : IServiceOperationManager {

        /// <summary>
        /// Neither argument is touched, so callers get the exception and never an updated
        /// BusinessEntity.
        /// </summary>
        public BusinessEntity DoProcess(IBocStateProvider StateMgr, BusinessEntity o) {
            throw new NotImplementedException("You need to implement your service operation: UpdateOrder from (Milerel.DataServices.Business.Generated.OBNORA.ServiceOperations)");
        }
    }
}

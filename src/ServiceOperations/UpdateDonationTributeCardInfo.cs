/*
 * Registers UpdateDonationTributeCardInfo as a service operation whose DoProcess always throws
 * NotImplementedException.
 */
using System;
using Milerel.DataServices.Common.Interfaces;
using Milerel.Logging;
using IBusinessObjectCollection = TIMSS.API.Core.IBusinessObjectCollection;
using Milerel.Persistence;

namespace Milerel.DataServices.Business.Generated.OBNORA.ServiceOperations {

    internal class UpdateDonationTributeCardInfo : IServiceOperationManager {

        /// <summary>
        /// The state provider and the entity are ignored, and callers receive the exception rather
        /// than a BusinessEntity.
        /// </summary>
        public BusinessEntity DoProcess(IBocStateProvider StateMgr, BusinessEntity o) {
            throw new NotImplementedException("You need to implement your service operation: UpdateDonationTributeCardInfo from (Milerel.DataServices.Business.Generated.OBNORA.ServiceOperations)");
        }
    }
}

/*
 * Loads every PlanCategory whose ParentId is 17, the same value as PlanIds.Specialty. ToArray
 * materializes the result, so callers enumerate a fixed snapshot. A null unit of work is rejected
 * in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;

namespace ElneTia.Client
{
    public class GetSpecialtiesQuery
    {
        private readonly IUnitOfWork _unitOfWork;

        public GetSpecialtiesQuery(IUnitOfWork unitOfWork)
        {
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        }

        public IEnumerable<PlanCategory> Execute()
        {
            return _unitOfWork.Query<PlanCategory>().Where(x => x.ParentId == 17).ToArray();
        }
    }
}

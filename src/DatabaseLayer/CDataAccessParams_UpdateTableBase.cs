/*
 * Carries the DataTable whose changes a derived operation writes back to the database, plus
 * optional row-updating and row-updated callbacks that are exposed for the data layer to attach
 * during that update.
 */
using System.Data;
using Telviro.Common.Base.CoreUtils;
using Telviro.Interfaces.Common.Database.DatabaseLayer;

namespace Telviro.Common.Database.DatabaseLayer
{
    internal abstract class CDataAccessParams_UpdateTableBase : CDataAccessParamsBase
    {
        /// <summary>
        /// Left null by the single-argument constructor, as is m_oRowUpdated, so readers of either
        /// property must allow for a missing handler.
        /// </summary>
        private readonly CDatabaseLayerDefs.RowUpdatingEventHandler m_oRowUpdating;
        private readonly CDatabaseLayerDefs.RowUpdatedEventHandler m_oRowUpdated;

        private readonly DataTable m_oDataTable;

        protected CDataAccessParams_UpdateTableBase(DataTable i_oDataTable)
        {
            CUfxAssert.IsNotNull(i_oDataTable);

            m_oDataTable = i_oDataTable;
        }

        /// <summary>
        /// Only the table is asserted non-null; either handler may be passed as null.
        /// </summary>
        protected CDataAccessParams_UpdateTableBase(DataTable i_oDataTable,
            CDatabaseLayerDefs.RowUpdatingEventHandler i_oRowUpdating, CDatabaseLayerDefs.RowUpdatedEventHandler i_oRowUpdated)
        {
            CUfxAssert.IsNotNull(i_oDataTable);

            m_oRowUpdating = i_oRowUpdating;
            m_oRowUpdated = i_oRowUpdated;
            m_oDataTable = i_oDataTable;
        }

        public CDatabaseLayerDefs.RowUpdatingEventHandler p_oRowUpdating
        {
            get { return m_oRowUpdating; }
        }

        public CDatabaseLayerDefs.RowUpdatedEventHandler p_oRowUpdated
        {
            get
            {
                return m_oRowUpdated;
            }
        }

        public DataTable p_oDataTable
        {
            get
            {
                CUfxAssert.IsNotNull(m_oDataTable);
                return m_oDataTable;
            }
        }
    }
}

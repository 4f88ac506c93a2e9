/*
 * Contract is a repository item that starts active and links a service, a system, a required
 * transport contract, and lists of integrations and resources. TransportContractRequiredAttribute
 * checks the transport contract in two steps. It first reports a missing value. Otherwise it runs
 * EntityValidator on the nested object and surfaces that object's first error under the contract's
 * own member path.
 */
using VALRITO.Libraries.Common.Validation;
using VALRITO.Libraries.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;
using System.Linq;

namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// Stores a contract
    /// </summary>
    [Serializable]
    [DataServiceKey("ContractId")]
    public class Contract : RepositoryItem
    {

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public Contract()
            : base()
        {
            // A new contract is active until changed.
            IsActive = true;
        }

        #endregion


        #region Public Properties

        public int? ContractId { get; set; }

        public Service Service { get; set; }

        public System System { get; set; }

        [Required]
        [TransportContractRequired]
        [DisplayName("Transport Contract")]
        public TransportContract TransportContract { get; set; }

        public List<Integration> Integrations { get; set; }

        public List<Model.Config.Resource> Resources { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the config item type
        /// </summary>
        public override Types.ConfigItemTypes GetConfigItemType()
        {
            return Types.ConfigItemTypes.Contract;
        }

        #endregion

    }

    public class TransportContractRequiredAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // A null value fails with the fixed message, naming the member by the validation
            // context's display name.
            if (value == null)
            {
                return new ValidationResult(
                    "The TransportContract field is required.",
                    new List<string>() { validationContext.DisplayName }
                    );
            }

            // The cast assumes the attribute sits on a TransportContract property; this step
            // checks the nested object's own annotations.
            var result = EntityValidator.Validate((TransportContract) value);
            if (result.HasError)
            {
                // Only the first nested error is returned. Its member names are prefixed with this
                // property's member name, so an error on Name becomes TransportContract.Name.
                var vResult = result.Errors.First();
                var vNames = vResult.MemberNames.Select(mn => validationContext.MemberName + "." + mn);
                return new ValidationResult(vResult.ErrorMessage, vNames);
            }

            return ValidationResult.Success;
        }
    }

}

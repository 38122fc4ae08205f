using System.Collections.Generic;
using Calsatra.Driver.AD2CP.Validator;

namespace Calsatra.SeaConfig.Core
{
    /// <summary>Receives the validation results of a deployment (DeploymentConfigValidator.ValidationResultsEvent).</summary>
    public delegate void ValidationResultHandler(List<IValidationResult> results);
}

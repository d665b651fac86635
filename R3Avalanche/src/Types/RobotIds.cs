/*
 * Names a plain list of robot ID strings "RobotIds" for data contract serialization.
 */
namespace R3.Avalanche.Types {
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [CollectionDataContract(Name="RobotIds")]
    public class RobotIds: List<string> {
    }
}

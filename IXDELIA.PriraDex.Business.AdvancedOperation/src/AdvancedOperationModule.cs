/*
 * Declares the advanced-operation module as an empty implementation of the shared IModule
 * interface.
 */
namespace IXDELIA.PriraDex.Business.AdvancedOperation;

public class AdvancedOperationModule : Global.Shared.Interfaces.IModule
{
}

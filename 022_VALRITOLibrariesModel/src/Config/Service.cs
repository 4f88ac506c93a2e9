/*
 * Models a service that belongs to a System, has a Direction, and is related to integrations,
 * resources, contracts and other services through inbound and outbound collections. Direction sets
 * the connection rules. Send services pair with Receive services, and TwoWaySend services with
 * TwoWayReceive services, with no System check. Receive-side services pass on to send-side
 * services only within the same System. TestServiceRelations applies these rules to both relation
 * collections and throws at the first relation that breaks them.
 */
using System;
using System.Collections.Generic;
using System.Data.Services.Common;
using VALRITO.Libraries.Model.Config.Comparers;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable()]
    [DataServiceKey("ServiceId")]
    public class Service : Interfaces.RepositoryItem
    {
        #region [ Constructors ]

        /// <summary>
        /// New services start active; IsActive comes from the base class.
        /// </summary>
        public Service()
        {
            IsActive = true;
        }

        #endregion

        #region [ Properties (getter and setter) ]

        public int? ServiceId { get; set; }

        public Direction Direction { get; set; }
        /// <summary>
        /// Write-only. The integer is turned into its decimal string and read back by Enum.Parse.
        /// An integer with no named member still parses, and a Direction like that makes both
        /// IsXWithinSystem properties null, so TestServiceRelations checks nothing for it.
        /// </summary>
        public int DirectionValue
        {
            set { Direction = (Direction)Enum.Parse(typeof(Direction), value.ToString()); }
        }

        public ICollection<Integration> Integrations { get; set; }
        public List<Resource> Resources { get; set; }
        public System System { get; set; }
        public ICollection<Service> ServiceRelationsInbound { get; set; }
        public ICollection<Service> ServiceRelationsOutbound { get; set; }

        /// <summary>
        /// True for Send and TwoWaySend, whose inbound sources must pass the within-system rule,
        /// and false for Receive and TwoWayReceive, whose inbound sources must pass the outside
        /// rule.
        /// </summary>
        public bool? IsInboundWithinSystem
        {
            get 
            {
                if (Direction == Direction.Receive || Direction == Direction.TwoWayReceive)
                    return false;
                if (Direction == Direction.Send || Direction == Direction.TwoWaySend)
                    return true;
                return null;
            }
        }
        /// <summary>
        /// The mirror of IsInboundWithinSystem. For a named send or receive Direction exactly one
        /// of the two is true, and for any other Direction both are null.
        /// </summary>
        public bool? IsOutboundWithinSystem
        {
            get 
            {
                if (Direction == Direction.Receive || Direction == Direction.TwoWayReceive)
                    return true;
                if (Direction == Direction.Send || Direction == Direction.TwoWaySend)
                    return false;
                return null;
            }
        }


        public List<TransportContract> TransportContracts { get; set; }

        public List<Contract> Contracts { get; set; }

        #endregion

        #region [ Public methods ]

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.Service;
        }

        /// <summary>
        /// Throws a plain Exception at the first related service that breaks a rule. For a known
        /// Direction exactly two of the four blocks run. A send-side service checks its outbound
        /// targets with the outside rule and its inbound sources with the within rule, and a
        /// receive-side service does the reverse. Null collections are skipped.
        /// </summary>
        public void TestServiceRelations()
        {
            // Used only to choose the error message after the within-system rule fails, so a
            // System mismatch can be told apart from a direction mismatch.
            var systemComparer = new System_Id_Comparer();

            // This service sends, so each outbound target must be its exact partner: Send to
            // TwoWayReceive throws.
            if (IsOutboundWithinSystem == false)
            {
                var sourceService = this;
                if (ServiceRelationsOutbound != null)
                {
                    foreach (var targetService in ServiceRelationsOutbound)
                    {
                        if (CanConnectToOutsideSystem(targetService) == false)
                        {
                            // throw exception
                            throw new Exception(
                                string.Format(
                                    "Service relation can not be setup in this way. Should have direction (Send -> Receive || Two Way Send -> Two Way Receive). Source Service {0} has direction {1} and target Service {2} has direction {3}",
                                    sourceService.Name, sourceService.Direction, targetService.Name,
                                    targetService.Direction));
                        }
                    }
                }
            }

            // This service receives, so each inbound source is tested as the sender, and its
            // Direction comes first in the pairing.
            if (IsInboundWithinSystem == false)
            {
                var sourceService = this;

                if (ServiceRelationsInbound != null)
                {
                    foreach (var targetService in ServiceRelationsInbound)
                    {
                        if (targetService.CanConnectToOutsideSystem(sourceService) == false)
                        {
                            // throw exception
                            throw new Exception(
                                string.Format(
                                    "Service relation can not be setup in this way. Should have direction (Send -> Receive || Two Way Send -> Two Way Receive). Source Service {0} has direction {1} and target Service {2} has direction {3}",
                                    targetService.Name, targetService.Direction, sourceService.Name,
                                    sourceService.Direction));
                        }
                    }
                }
            }

            // This service receives, so each outbound target must share its System and have a send
            // Direction; for example, TwoWayReceive to Send passes.
            if (IsOutboundWithinSystem == true)
            {
                var sourceService = this;

                if (ServiceRelationsOutbound != null)
                {
                    foreach (var targetService in ServiceRelationsOutbound)
                    {
                        // On failure the message names both Systems if they differ, showing
                        // "[NULL]" for a missing one, and otherwise names only the directions.
                        if (CanConnectToWithinSystem(targetService) == false)
                        {
                            // throw exception

                            if (systemComparer.Equals(sourceService.System, targetService.System) == false)
                            {
                                throw new Exception(string.Format("Service relation can not be setup in this way. Services should have the same System and directions (Receive or Two Way Receive -> Send or Two Way Send). Source Service {0} has System {1} and direction {2} and target Service {3} has System {4} and direction {5}",
                                sourceService.Name, GetSystemNameSafe(sourceService.System), sourceService.Direction, targetService.Name, GetSystemNameSafe(targetService.System), targetService.Direction));
                            }
                            else
                            {
                                throw new Exception(string.Format("Service relation can not be setup in this way. Should have direction (Receive or Two Way Receive -> Send or Two Way Send). Source Service {0} has direction {1} and target Service {2} has direction {3}",
                                    sourceService.Name, sourceService.Direction, targetService.Name, targetService.Direction));
                            }
                        }
                    }
                }
            }
            // This service sends, so each inbound source must be a receive-side service of the
            // same System. In the message, "Source Service" names the related service.
            if (IsInboundWithinSystem == true)
            {
                var sourceService = this;

                if (ServiceRelationsInbound != null)
                {
                    foreach (var targetService in ServiceRelationsInbound)
                    {
                        if (targetService.CanConnectToWithinSystem(sourceService) == false)
                        {
                            // throw exception

                            if (systemComparer.Equals(targetService.System, sourceService.System) == false)
                            {
                                throw new Exception(string.Format("Service relation can not be setup in this way. Services should have the same System and directions (Receive or Two Way Receive -> Send or Two Way Send). Source Service {0} has System {1} and direction {2} and target Service {3} has System {4} and direction {5}",
                                targetService.Name, GetSystemNameSafe(targetService.System), targetService.Direction, sourceService.Name, GetSystemNameSafe(sourceService.System), sourceService.Direction));
                            }
                            else
                            {
                                throw new Exception(string.Format("Service relation can not be setup in this way. Should have direction (Receive or Two Way Receive -> Send or Two Way Send). Source Service {0} has direction {1} and target Service {2} has direction {3}",
                                    targetService.Name, targetService.Direction, sourceService.Name, sourceService.Direction));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Supplies "[NULL]" for a missing System so the error message can still be formatted.
        /// </summary>
        private static string GetSystemNameSafe(System system)
        {
            if (system == null)
            {
                return "[NULL]";
            }
            else
            {
                return system.Name;
            }
        }

        /// <summary>
        /// True if either rule allows the connection. It adds no System check of its own, so Send
        /// to Receive passes even across systems.
        /// </summary>
        public bool CanConnectTo(Service target)
        {
            if (CanConnectToOutsideSystem(target)) return true;
            if (CanConnectToWithinSystem(target)) return true;
            return false;
        }

        internal bool CanConnectToOutsideSystem(Service target)
        {
            if (Direction == Direction.Send && target.Direction == Direction.Receive)
            {
                return true;
            }
            if (Direction == Direction.TwoWaySend && target.Direction == Direction.TwoWayReceive)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Requires the same System first, then this service on the receive side and target on the
        /// send side, with one-way and two-way mixed freely. Receive to TwoWaySend passes here,
        /// while Send to Receive fails.
        /// </summary>
        internal bool CanConnectToWithinSystem(Service target)
        {
            var systemComparer = new System_Id_Comparer();
            if (systemComparer.Equals(System, target.System) == false) return false;
            if (Direction == Direction.Receive && (target.Direction == Direction.Send || target.Direction == Direction.TwoWaySend)) return true;
            if (Direction == Direction.TwoWayReceive && (target.Direction == Direction.Send || target.Direction == Direction.TwoWaySend)) return true;
            return false;
        }

        #endregion
    }
}

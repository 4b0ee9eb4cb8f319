/*
 * Declares the contracts a car is split into: structure (part slots and fluid containers), jack,
 * paintable body, decals, radio, driving, jobs, mess and registration plates. It also declares
 * helpers for fluid binders and slot dependencies. Each module interface extends ICarModule,
 * itself an IBehaviour, whose EnableModule hands the module its Car. Modules that hold collections
 * pair Register and Unregister methods. Driving is split between the vehicle side,
 * IDriveableVehicle, and the character side, IDrivingModule.
 */
using Dalmelix.Interactables;
using Dalmelix.Jobs;
using Dalmelix.Mess;
using Dalmelix.Vehicles.Procedural;
using Dalmelix.Vehicles.Variant;
using PolymindGames;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Vehicles
{
    //========[STRUCTURE]========//
    public interface ICarStructureModule : ICarModule
    {
        #region [Collection]

        /// <summary>
        /// These are read-only here; on this interface, only the Register and Unregister methods
        /// below take slots or containers.
        /// </summary>
        IEnumerable<CarPartSlot> Slots { get; }
        IEnumerable<CarFluidContainer> FluidContainers { get; }

        #endregion
        
        #region [Events]

        /// <summary>
        /// Each event passes the slot or container concerned, so one handler can serve many of
        /// them.
        /// </summary>
        event UnityAction<CarPartSlot> OnSlotRegistered;
        event UnityAction<CarPartSlot> OnSlotUnregistered;
        event UnityAction<CarFluidContainer> OnFluidContainerRegistered;
        event UnityAction<CarFluidContainer> OnFluidContainerUnregistered;

        #endregion
        
        #region [Getters]

        /// <summary>
        /// Try pattern: check the returned bool before using target.
        /// </summary>
        bool TryGetFluid(CarFluidIdentifier identifier, out CarFluidContainer target);
        bool TryGetSlot(CarSlotIdentifier identifier, out CarPartSlot target);
        bool TryGetWheelSlot(WheelIdentifier identifier, out CarWheelSlot target);
        
        /// <summary>
        /// Unlike the bool getters, this writes matches into a list the caller supplies and returns
        /// an int, so the caller owns that list and can reuse it.
        /// </summary>
        int TryGetSlots(CarSlotIdentifier identifier, List<CarPartSlot> targets);

        #endregion
        
        #region [Setter]

        void RegisterFluidContainer(CarFluidContainer container);
        void RegisterSlot(CarPartSlot slot);
        
        void UnregisterFluidContainer(CarFluidContainer container);
        void UnregisterSlot(CarPartSlot slot);

        #endregion
        
        bool IsRepaired();
        bool HasRequiredSlotValid();
        bool HasFluidsValid();
    }
    
    /// <summary>
    /// BindCar and UnbindCar form a pair, so a component can be attached to a car and later
    /// released.
    /// </summary>
    public interface ICarComponent
    {
        Car Car {get;}
        void BindCar(Car car);
        void UnbindCar();
    }

    public interface ICarModule : IBehaviour
    {
        /// <summary>
        /// Beyond IBehaviour, this is the only member every module shares, and it is where a module
        /// receives its Car.
        /// </summary>
        void EnableModule(Car car);
    }
    
    
    //========[JACK]========//
    public interface ICarJackModule : ICarModule
    {
        /// <summary>
        /// Both jack events carry the CarJackToolSlot concerned, matching MountedCarJackSlot below.
        /// </summary>
        event UnityAction<CarJackToolSlot> OnCarJackMounted;
        event UnityAction<CarJackToolSlot> OnCarJackDemounted;

        bool IsCarJackMounted { get; }
        CarJackToolSlot MountedCarJackSlot { get; }

        void SetJackRequirements(bool isRequired);
        void SetJackHeight(float height);
        
        /// <summary>
        /// CanConnectJack and CanDisconnectJack let callers check before calling ConnectJack or
        /// RemoveJack.
        /// </summary>
        void ConnectJack(CarJackToolSlot connected);
        void RemoveJack();

        bool IsWheelInAir(WheelIdentifier wheel);
        bool CanConnectJack();
        bool CanDisconnectJack();

        bool HasAllTires();
        bool AreTiresMounted();
    }
    
    
    //========[BODY]========//
    public interface ICarBodyModule : ICarModule
    {
        bool IsInitialized { get; }
        
        #region [Collection]

        IEnumerable<PaintableCarElement> GetPaintableElements();

        #endregion
        
        #region [Getters]

        /// <summary>
        /// Looks up one element by its slot identifier, alongside the full enumeration above.
        /// </summary>
        PaintableCarElement GetPaintableElement(CarSlotIdentifier identifier);
        
        /// <summary>
        /// These queries are keyed by PaintableProperty; they cover the whole body here, and a
        /// single part through PartHas and CalculatePartPixels.
        /// </summary>
        bool Has(PaintableProperty property);
        bool HasChanged(PaintableProperty property);
        float CalculateNormalizedAmount(PaintableProperty property);

        bool PartHas(CarSlotIdentifier identifier, PaintableProperty property);
        
        /// <summary>
        /// Each color measure comes as a whole-body total and as a per-part variant that takes a
        /// CarSlotIdentifier.
        /// </summary>
        float CalculateTotalPaintProgress(PaintColorData color);
        float CalculatePartPaintProgress(CarSlotIdentifier identifier, PaintColorData color);

        float CalculatePaintAmountProgress(PaintColorData color);
        float CalculatePartPaintAmountProgress(CarSlotIdentifier identifier, PaintColorData color);

        /// <summary>
        /// Callbacks are registered per PaintableProperty, so keep the delegate to hand the same
        /// one to UnregisterUpdate.
        /// </summary>
        void RegisterUpdate(PaintableProperty property, UnityAction callback);
        void UnregisterUpdate(PaintableProperty property, UnityAction callback);
        
        /// <summary>
        /// Pixel counts use long, so totals past about 2.1 billion do not overflow.
        /// </summary>
        long GetTotalPixels();
        
        long CalculatePixels(PaintableProperty property);
        long CalculatePartPixels(CarSlotIdentifier identifier, PaintableProperty property);
        long GetPaintPixels(PaintColorData color);
        
        #endregion
        
        #region [Setters]

        void RegisterPaintable(PaintableCarElement paintable);
        void UnregisterPaintable(PaintableCarElement paintable);
        
        #endregion
    }
    
    
    //========[DECALS]========//
    public interface ICarDecalsModule : ICarModule
    {
        void Paint(Color color);
        
        void SpawnDents(DecalConfig config);
        void SpawnDirt(DecalConfig config);
        void SpawnRust(DecalConfig config);
        
        IEnumerable<SpawnProceduralDecal> DirtDecals { get; }
        IEnumerable<SpawnProceduralDecal> RustDecals { get; }
        IEnumerable<SpawnProceduralDecal> DentsDecals { get; }
    }
    
    
    //========[DRIVING]========//
    public interface ICarRadioModule : ICarModule
    {
        InteractionData ToggleInput { get; }
        InteractionData VolumeInput { get; }
    }
    
    /// <summary>
    /// Joins ICarModule and IDriveableVehicle, which both extend IBehaviour, and adds possession
    /// control, events, damage access and teleporting.
    /// </summary>
    public interface ICarDrivingModule : ICarModule, IDriveableVehicle
    {
        Car Car { get; }
        
        void SetPossessionAvailability(bool available);
        void MakeCarPossessable();
        
        event UnityAction VehiclePossessed;
        event UnityAction VehicleLeaved;

        PG.VehicleDamageController DamageController {get;}
        Transform GetWheelView(WheelIdentifier wheelIdentifier);

        void Teleport(Vector3 position, Quaternion rotation);
    }

    /// <summary>
    /// The vehicle side of driving: possession state, the physics body, the wheel colliders, and
    /// the transform and delay used when leaving.
    /// </summary>
    public interface IDriveableVehicle : IBehaviour
    {
        event UnityAction PossessedChanged;

        bool CanBePossessed { get; }
        /// <summary>
        /// Owner, IsPossessed and VehicleControl all have setters, so callers outside the vehicle
        /// can change them directly.
        /// </summary>
        Character Owner { get; set; }
        bool IsPossessed { get; set; }
        Rigidbody Rigidbody { get; }
        Transform LeaveTransform { get; }
        PG.IVehicleControl VehicleControl { get; set; }
        IEnumerable<WheelCollider> WheelsColliders { get; }
        float LeaveDelay { get; }

        void OnVehiclePossessed(Character character);
        void OnVehicleLeave();
        void SwitchCamera();
        bool IsReadyToDrive();
        /// <summary>
        /// RequestPossess takes the ICharacter interface, while OnVehiclePossessed above takes the
        /// concrete Character.
        /// </summary>
        void RequestPossess(ICharacter character);
        void Unstuck();
    }

    /// <summary>
    /// The character side of driving, an ICharacterModule whose PossessVehicle method and events
    /// work with IDriveableVehicle.
    /// </summary>
    public interface IDrivingModule : ICharacterModule
    {
        event UnityAction<IDriveableVehicle> VehiclePossessed;
        event UnityAction<IDriveableVehicle> VehicleLeft;

        void PossessVehicle(IDriveableVehicle vehicle);
        void LeaveVehicle();
        void MovementInput(Vector2 move, float brake);
        void ResetInput();
        void CameraInput(Vector2 delta);
        void SwitchCamera();
    }

    
    //========[JOB]========//
    public interface ICarJobsModule : ICarModule
    {
        event UnityAction TaskStateChanged;
        
        Job Job { get; }
        /// <summary>
        /// Progress is exposed several ways: the tracker enumeration, TotalTasks,
        /// CountCompletedTasks and the AreTasksCompleted flag.
        /// </summary>
        IEnumerable<ITaskTracker> TasksTrackers { get; }
        int TotalTasks {get;}
        bool AreTasksCompleted();

        void OnJobAccepted();
        void RegisterJob(Job job);
        /// <summary>
        /// The parameter is named taskListener, but its type is ITaskTracker.
        /// </summary>
        void RegisterTaskTracker(ITaskTracker taskListener);
        int CountCompletedTasks();
        void StartHonking();
        void StopHonking();
        void DisableInteractor();
        void DisableNPC();
    }

    
    //========[MESS]========//
    public interface ICarMessModule : ICarModule
    {
        event UnityAction OnMessUpdated;

        /// <summary>
        /// Returns a MessData value; IMessComputer instances are added and removed through Register
        /// and Unregister.
        /// </summary>
        MessData CalculateMess();
        void Register(IMessComputer messComputer);
        void Unregister(IMessComputer messComputer);
    }

    
    //========[REGISTRATION]========//
    public interface ICarRegistrationPlateModule : ICarModule
    {
        void RegisterPlate(RegistrationPlate plate);
        void UnregisterPlate(RegistrationPlate plate);
        /// <summary>
        /// Overloaded: accepts either a RegistrationPlateConfig or an int registration index.
        /// </summary>
        void SetPlates(RegistrationPlateConfig material);
        void SetPlates(int registrationIndex);
    }

    
    //========[FLUIDS]========//
    public interface IFluidContainerBinder : IBehaviour
    {
        /// <summary>
        /// Callers can check HasContainer before calling GetContainer.
        /// </summary>
        bool HasContainer();
        IFluidContainer GetContainer();
    }

    
    //========[SLOT]========//
    public interface ISlotDependency
    {
        /// <summary>
        /// Each method takes the parent CarPartSlot that the dependency is checked against.
        /// </summary>
        bool IsValid(CarPartSlot parent);
        void BlinkBlocking(CarPartSlot parent);
        void DisablePreview(CarPartSlot parent);
    }
}

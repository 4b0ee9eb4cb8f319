/*
 * Job asset describing a single work order: customer, car prefab with colour and plate, starting
 * car state, mess, a polymorphic task list, salary and behaviour flags. Get returns the asset
 * itself, which makes Job the concrete end of the IJob hierarchy. CalculateJobValue estimates pay
 * by pricing each task from game settings and from part prices in the unique scriptables database.
 * Setup forwards to the salary, and OnValidate hands the salary this asset as its owner, which the
 * auto-salary mode of MoneySalary and BonusMoneySalary depends on.
 */
using Dalmelix.Jobs;
using UnityEngine;
using MELRALIX.Utility;
using Dalmelix.Fluids;
using System.Linq;
using UnityEngine.Localization;
using System.Diagnostics;
using Dalmelix.Quests;
using Dalmelix.Setup;
using Dalmelix.UI;
using Dalmelix.Vehicles;
using Dalmelix.Managers;
using MELRALIX;
using System.Collections.Generic;
using System;

namespace Dalmelix.Jobs
{   
    [CreateAssetMenu(menuName = "Gameplay/Jobs/Create Job")]
    public class Job : IJob
    {
        [SerializeField] private bool m_IsStoryJob = false;
        [SerializeField] private Quest m_RelatedQuest;

        [SerializeField] private LocalizedString m_Title;
        [SerializeField] private LocalizedString m_Description;
        [SerializeField] private NPCData m_Customer;

        [SerializeField] private MessConfig m_Mess;

        [SerializeField] private Car m_CarPrefab;
        [SerializeField] private PaintColorData m_CarColor;
        [SerializeField] private RegistrationPlateConfig m_CarRegistration;
        [SerializeField, Space(30)] private CarStateConfiguration m_StateConfiguration;
        [SerializeField] private bool m_ShowResultPanel = true;
        [SerializeField] private bool m_ReturnByCall = true;
        [SerializeField] private bool m_SpawnNpc = true;
        [SerializeField] private bool m_EnableInteractor = true;

        public float ForcedDelay = -1;

        [Space(10)]
        [Header("Salary")]
        public SalaryData Salary;

        /// <summary>
        /// SerializeReference lets the list store instances of concrete subclasses of the abstract
        /// Task.
        /// </summary>
        [SerializeReference] private List<Task> m_Tasks = new List<Task>();

        public Car CarPrefab { get => m_CarPrefab; set => m_CarPrefab = value; }
        public PaintColorData CarColor { get => m_CarColor; set => m_CarColor = value; }
        public RegistrationPlateConfig CarRegistration { get => m_CarRegistration; set => m_CarRegistration = value; }

        public List<Task> Tasks { get => m_Tasks; set => m_Tasks = value; }
        public CarStateConfiguration StateConfiguration { get => m_StateConfiguration; set => m_StateConfiguration = value; }

        public bool IsStoryJob => m_IsStoryJob;
        public Quest RelatedQuest => m_RelatedQuest;

        public bool ShowResultPanel => m_ShowResultPanel;
        public bool ReturnByCall => m_ReturnByCall;
        public bool SpawnNpc => m_SpawnNpc;
        public bool EnableInteractor => m_EnableInteractor;


        public string Title => m_Title.GetLocalizedString();
        public string Description => m_Description.GetLocalizedString();
        public NPCData Customer => m_Customer;
        public MessConfig Mess => m_Mess;

        public void Setup()
        {
            // Salary is used without a null check here, unlike in OnValidate.
            Salary.Setup();
        }

        private void OnValidate()
        {
            foreach (var task in Tasks)
            {
                task.OnValidate();
            }

            // Passing this lets money salaries find their owning Job for automatic pricing.
            Salary?.OnValidate(this);
        }

        public override Job Get(IJobsManager manager)
        {
            return this;
        }

        public bool TryGetTask(long id, out Task task)
        {
            // Returns the first task whose RefID equals id.
            task = Tasks.Find(x => x.RefID == id);
            return task != null;
        }

        public int CalculateJobValue()
        {
            Stopwatch watch = Stopwatch.StartNew();

            int estimatedValue = 0;
            // The car identifier limits part prices to parts that fit this car, so CarPrefab must
            // be assigned.
            var carIdentifier = CarPrefab.Identifier;
            foreach (var task in Tasks)
            {
                // Arms are tested from top to bottom and the first match wins; task types that are
                // not listed add 0. For tires, the tire slot is repeated once per selected wheel,
                // so four wheels cost four of the priciest tire.
                int taskValue = task switch
                {
                    AddFluidTask => Settings.FluidTaskValue,
                    ChangeFluidTask => Settings.FluidTaskValue,
                    ChangeMultiplePartsTask t => CalculatePartsValue(carIdentifier, t.Parts),
                    ChangePartTask t => CalculatePartsValue(carIdentifier, new CarSlotIdentifier[] { t.Part }),
                    ChangeTiresTask t => CalculatePartsValue(carIdentifier, Enumerable.Repeat(GetTireIdentifier(), t.GetWheelsSelectedAmount())),
                    MountMultiplePartTask t => CalculatePartsValue(carIdentifier, t.Parts),
                    MountPartTask t => CalculatePartsValue(carIdentifier, new CarSlotIdentifier[] { t.Part }),
                    ClearCarTask => Settings.ClearCarTaskValue,
                    FillDentsTask => Settings.FillDentsTaskValue,
                    PaintCarTask => Settings.PaintTaskValue,
                    PaintCarPartTask => Settings.PaintTaskValue,
                    PaintShapeTask => Settings.PaintTaskValue,
                    PolishFillTask => Settings.PolishFillTaskValue,
                    PolishPaintTask => Settings.PolishPaintTaskValue,
                    RemoveRustTask => Settings.RemoveRustTaskValue,
                    _ => 0
                };
                estimatedValue += taskValue;
            }

            int oldValue = estimatedValue;

            // The multiplier is applied before rounding, and the result is rounded up to a whole
            // number.
            estimatedValue = Mathf.CeilToInt(estimatedValue * Settings.JobSalaryMultiplier);

            // Rounds to the nearest multiple of 5 (ties go up), with a floor of 5: 63 gives 65/5*5
            // = 65 and 42 gives 44/5*5 = 40.
            estimatedValue = Mathf.Max(5, (estimatedValue + 2) / 5 * 5);
            // The comparison is with the sum before the multiplier: with multiplier 1, a sum of 42
            // rounds to 40, which is below 42, so the job pays 45.
            if(estimatedValue < oldValue)
                estimatedValue += 5;

            watch.Stop();
            return estimatedValue;
        }
                
        /// <summary>
        /// Each slot is priced as the most expensive CarPart that fits both the slot and the car,
        /// or the default part price from settings when none fits. Each slot scans the whole
        /// database, and a slot that appears twice is counted twice.
        /// </summary>
        private int CalculatePartsValue(CarIdentifier car, IEnumerable<CarSlotIdentifier> slots)
        {
            int totalValue = 0;
            var database = UniqueScriptablesDatabase;
            foreach(var slot in slots)
            {
                UniqueScriptableObject[] availableCarParts = database.FindAll(x =>
                {
                    bool isValid = x is CarPart part && part.IsSlotMatching(slot) && part.IsCarMatching(car);
                    return isValid;
                }).ToArray();
                int resultPartValue = Settings.DefaultCarPartPriceValue;
                if(availableCarParts.Length > 0)
                {
                    resultPartValue = availableCarParts.Max(x =>
                    {
                        // The filter above already keeps only CarPart entries; this branch exists
                        // because Max needs an int for every element.
                        if (x is not CarPart carPart)
                            return 0;

                        return carPart.Price;
                    });
                }

                totalValue += resultPartValue;
            }

            return totalValue;
        }

        private CarSlotIdentifier GetTireIdentifier()
        {
            // The tire slot is the first CarSlotIdentifier whose asset name ends with "Tire"; the
            // method returns null when there is none.
            return UniqueScriptablesDatabase.Find(x =>
            {
                if (x is not CarSlotIdentifier carSlotIdentifier)
                    return false;

                return carSlotIdentifier.name.EndsWith("Tire");
            }) as CarSlotIdentifier;
        }

        /// <summary>
        /// Both are resolved through Game.Instance on every access.
        /// </summary>
        private GameSettings Settings => Game.Instance.Database.Settings;
        private UniqueScriptablesDatabase UniqueScriptablesDatabase => Game.Instance.Database.Scriptables;
    }
}

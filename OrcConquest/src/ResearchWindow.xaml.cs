/*
 * Shows a dialog that sorts every tech definition into three lists (known, researchable now, not
 * yet) and lets the player choose the next research. The constructor stores the definitions, the
 * player's techs and the current choice, then fills the lists at once. Each researchable entry
 * carries its TechType in its Tag. A click with a selection copies that Tag into CurrentTechType
 * and sets DialogResult true; with no selection it shows an error and the dialog stays open.
 */
using CommonLib;
using OrcConquestLib;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace OrcConquest
{
    /// <summary>
    /// Interaction logic for ResearchWindow.xaml
    /// </summary>
    public partial class ResearchWindow : Window
    {
        private TechDefList mDefs;
        private TechnologyList mKnown;

        /// <summary>
        /// The research chosen; the caller reads it after a true DialogResult.
        /// </summary>
        public TechDefItem.TechType CurrentTechType { get; private set; }

        public ResearchWindow(TechDefList aDefs, TechnologyList aKnown, TechDefItem.TechType aCurrent)
        {
            InitializeComponent();
            mDefs = aDefs;
            mKnown = aKnown;
            CurrentTechType = aCurrent;
            // Runs after the fields are set, because it reads both lists and CurrentTechType.
            FillLists();
        }

        /// <summary>
        /// Sorts every definition into known, researchable now and not yet. Commercial research and
        /// techs already started stay researchable, besides those whose prerequisites are all met.
        /// The current research starts selected.
        /// </summary>
        private void FillLists()
        {
            List<TechDefItem> available = mKnown.GetAvailableTechs(mDefs);
            foreach (TechDefItem def in mDefs)
            {
                TechnologyItem tech = mKnown.GetTechType(def.TechTypeValue);
                bool researchable = def.TechTypeValue == TechDefItem.TechType.COMMERCIAL;
                if (!researchable && tech != null && tech.IsComplete(mDefs))
                {
                    knownLb.Items.Add(def.DescValue);
                    continue;
                }
                // Example: a tech at 3 of 10 progress whose prerequisites are missing from
                // available still lands here, because tech is not null.
                if (researchable || tech != null || available.Exists(x => x.TechTypeValue == def.TechTypeValue))
                {
                    ListBoxItem item = new ListBoxItem()
                    {
                        Content = def.DescValue + " (" + def.GetProgressString(tech?.ProgressValue ?? 0) + ")",
                        Tag = def.TechTypeValue
                    };
                    availLb.Items.Add(item);
                    // When the current research is not in this list, nothing starts selected, and
                    // a click on change shows the error.
                    if (def.TechTypeValue == CurrentTechType)
                    {
                        availLb.SelectedItem = item;
                    }
                    continue;
                }
                notYetLb.Items.Add(def.DescValue + " (cost " + def.CostValue.ToString() + ")");
            }
        }

        private void changeBtn_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = availLb.SelectedItem as ListBoxItem;
            if (item == null)
            {
                ResultBox.ShowError("You must select a research.");
                return;
            }
            // The Tag is always the boxed TechType set in FillLists, so this cast matches.
            CurrentTechType = (TechDefItem.TechType)item.Tag;
            DialogResult = true;
        }
    }
}

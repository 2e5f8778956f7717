using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// An upgade-able description field, that reveals what a card will look like after the upgrade.
/// </summary>
public class WidgetCardDescription : MonoBehaviour
{
    [SerializeField] private UIGrid m_grid;
    [SerializeField] private GameObject m_parent_description_normal;
    [SerializeField] private GameObject m_parent_description_upgrade;
    [SerializeField] private GameObject m_parent_info_primary;
    [SerializeField] private GameObject m_parent_info_secondary;
    [SerializeField] private UILabel m_label_info_primary;
    [SerializeField] private UILabel m_label_info_secondary;

    /// <summary>
    /// Populates the description with the stat changes of the inventory card's upgrade.
    /// </summary>
    public void populate(CardInventory inventory, bool is_primary)
    {
        // Repositioned on a later call, after the SetActive changes below have taken effect in the
        // grid.
        GameHelper.wait_to_call(this, () => m_grid.Reposition());
        m_parent_description_normal.SetActive(true);
        m_parent_description_upgrade.SetActive(false);

        // The normal description is left showing when there is no upgrade.
        if ((inventory == null) || !inventory.CanUpgrade)
        {
            return;
        }

        // Display info if it's not an emtpy string. Protect against NGUI localization.
        CardReferenceTower card_tower = inventory.Card as CardReferenceTower;
        // The secondary line of a tower card shows the tower health change even when the secondary
        // description is empty.
        bool use_tower_health = (card_tower != null) && !is_primary;
        var description = is_primary ? inventory.Card.CardDefinition.DescriptionPrimary : inventory.Card.CardDefinition.DescriptionSecondary;
        bool show = !string.IsNullOrEmpty(description) || use_tower_health;
        m_parent_info_primary.SetActive(show);
        m_parent_info_secondary.SetActive(show);

        if (!show)
        {
            return;
        }

        // Add all the upgrade attributes.
        List<CardUpgradeData> attribute_changes = CardUpgradeData.create(inventory.Card, inventory.UpgradedCard);

        if (attribute_changes == null)
        {
            return;
        }

        // A mini-hack, since the health key is the CardStatType attribute name (TowerHealth)
        if (use_tower_health)
        {
            // Keeps only the tower health entry for the tower secondary line.
            attribute_changes.RemoveAll((CardUpgradeData x) => (x.StatType != CardStatType.TowerHealth));
        }
        else
        {
            // Other lines keep only stats whose display key appears in the description text.
            attribute_changes.RemoveAll((CardUpgradeData x) => ((x.DisplayValueKey == null) || !description.Contains(x.DisplayValueKey)));
        }

        // There's nothing to show here if there are no changes.
        if (attribute_changes.Count == 0)
        {
            m_parent_info_primary.SetActive(false);
            m_parent_info_secondary.SetActive(false);
            return;
        }

        // Create the upgraded widget card description.
        if (attribute_changes.is_index_valid(0))
        {
            CardUpgradeData change_0 = attribute_changes[0];
            int amount_0 = change_0.AmountUpgraded - change_0.Amount;
            // The format shows a sign for non-zero values, for example an amount of 5 going to 8
            // shows "+3", 8 going to 5 shows "-3", and no change shows "0".
            m_label_info_primary.text = string.Format("{0} {1}", amount_0.ToString("+#;-#;0"), change_0.AttributeName);
        }
        else
        {
            m_parent_info_primary.SetActive(false);
        }

        if (attribute_changes.is_index_valid(1))
        {
            CardUpgradeData change_1 = attribute_changes[1];
            int amount_1 = change_1.AmountUpgraded - change_1.Amount;
            m_label_info_secondary.text = string.Format("{0} {1}", amount_1.ToString("+#;-#;0"), change_1.AttributeName);
        }
        else
        {
            m_parent_info_secondary.SetActive(false);
        }

        // The upgrade view replaces the normal description only when at least one change was
        // written.
        m_parent_description_normal.SetActive(false);
        m_parent_description_upgrade.SetActive(true);
    }
}

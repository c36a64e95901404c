/*
 * Singleton that shows the migration popup only in the Frontend scene and defers it in any other
 * scene.
 */
using UnityEngine;
using JetBrains.Annotations;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MigrationManager
{
    private static MigrationManager m_inst;
    private bool migrateDue = false;

    // main instance property
    public static MigrationManager Instance => m_inst ?? (m_inst = new MigrationManager());

    public void LaunchMigrationPopup()
    {
        if (SceneManager.GetActiveScene().name != "Frontend")
        {
            migrateDue = true;
            return;
        }

        PopupManager.LaunchPopup(MigrationPopupController.Create());
    }

    /// <summary>
    /// If a launch was deferred, it is retried, the flag is cleared and true is returned.
    /// </summary>
    public bool CheckMigrationPopupDue()
    {
        if (migrateDue)
        {
            LaunchMigrationPopup();
            migrateDue = false;
            return true;
        }
        return false;
    }
}

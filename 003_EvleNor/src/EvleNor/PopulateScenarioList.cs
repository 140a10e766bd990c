/*
 * Fills a scroll list with one row per scenario from the load menu's filtered list, a page at a
 * time, then adds numbered page buttons below. Playable scenarios get a load handler, a share
 * link, their details and a five-star rating. Locked ones use a separate prefab whose click opens
 * a purchase prompt. PopulateScenarios reads everything through menu, which Awake resolves. Page
 * buttons set currentPage and call PopulateScenarios again, which rebuilds the rows and the
 * pagination together.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;
using UnityEngine.Events;

namespace EvleNor
{
    public class PopulateScenarioList : MenuPopulator
    {
        public GameObject scenarioItemButtonPrefab;
        public GameObject lockedScenarioItemButtonPrefab;
        public GameObject goldStarPrefab;
        public GameObject silverStarPrefab;
        public GameObject noScenariosFoundPrefab;

        public LoadScenarioMenu menu;

        public GameObject paginationButtonPrefab;
        /// <summary>
        /// Rows per page; it also sets how many page buttons BuildPagination creates.
        /// </summary>
        public int paginationLimit = 20;
        /// <summary>
        /// Zero-based, so page n shows filteredScenarios indices n*paginationLimit up to
        /// (n+1)*paginationLimit-1.
        /// </summary>
        public int currentPage = 0;


        /// <summary>
        /// Outline components of the current page buttons, walked by each button's click handler to
        /// move the highlight.
        /// </summary>
        List<Outline> paginationButtonHighlights = new List<Outline>();

        void Awake()
        {
            // menu must be resolved before Filter is called on it, because PopulateScenarios later
            // reads filteredScenarios through the same reference.
            if (menu == null)
            {
                menu = Globals.MenuGameObject.GetComponent<LoadScenarioMenu>();
            }

            menu.Filter();
        }

        public virtual void PopulateScenarios()
        {
            EnableScrollViewLayoutElements();

            ClearTransform();
            int index = 0;

            // Start at the first entry of the current page; with limit 20 and currentPage 2 this
            // is 40.
            index = currentPage * paginationLimit;

            // Stops at whichever comes first, the list end or the page end; with 45 scenarios on
            // page 2 it builds indices 40 to 44 and leaves index at 45, which BuildPagination then
            // receives.
            for (; index < menu.filteredScenarios.Count && index < (currentPage + 1) * paginationLimit; index++)
            {
                var scenarioData = menu.filteredScenarios[index];
                GameObject scenarioItemButtonGO;

                if ( ! scenarioData.canPlay)
                {
                    scenarioItemButtonGO = Instantiate(lockedScenarioItemButtonPrefab, transform, false);
                }
                else
                {
                    scenarioItemButtonGO = Instantiate(scenarioItemButtonPrefab, transform, false);
                }

                if (scenarioItemButtonGO != null)
                {
                    // The load handler gets this freshly built item filled through CloneFrom, not
                    // the filteredScenarios entry itself.
                    ScenarioManifestItem newItem = new ScenarioManifestItem();
                    newItem.CloneFrom(scenarioData);
                    Button newItemButton = scenarioItemButtonGO.transform.Find("HeaderLine/LoadScenarioButton")?.GetComponent<Button>();

                    // The load button is looked up under HeaderLine first, then on the row root;
                    // if both are missing an error is logged and the AddListener calls below get a
                    // null button.
                    if (newItemButton == null) //older scenarios need the button on different GameObject in the prefab.
                    {
                        newItemButton = scenarioItemButtonGO.transform.GetComponent<Button>();
                        if(newItemButton == null)
                            Debug.LogError("PopulateScenarioList::PopulateScenarios::No Load Scenario button found!");
                    }

                    if (scenarioData.canPlay) // This scenario can be played / does it have a valid version
                    {
                        newItemButton.onClick.AddListener(delegate
                        {
                            Scenario.SetEditMode(false);
                            Scenario.StartLoadingScenario(newItem);
                        });

                        // The share link is optional in the prefab, so a row without one is filled
                        // without it.
                        var customSimsLink = scenarioItemButtonGO.transform.Find("ExpandingLine/AuthorGroup/ShareLink")?.GetComponent<Button>();
                        if (customSimsLink != null)
                        {
                            // Only scenarios with a sims_id produce a copyable link; the rest show
                            // a localised error when the link is clicked.
                            if (!string.IsNullOrEmpty(scenarioData.sims_id))
                            {
                                customSimsLink.onClick.AddListener(delegate
                                {
                                    Menu.OpenCopyableTextfieldBox(EditScenarioMenu.GenerateLinkHTML(scenarioData.sims_id));
                                });
                            }
                            else
                            {
                                customSimsLink.onClick.AddListener(delegate
                                {
                                    Menu.DisplayErrorMessage("ErrorMessage/Cannot share this scenario", "Error", false);
                                });
                            }
                        }

                        SetChildText(scenarioItemButtonGO, "HeaderLine/ScenarioName", scenarioData.scenarioName);
                        SetChildText(scenarioItemButtonGO, "ExpandingLine/DescGroup/ScenarioDesc", scenarioData.desc);
                        SetChildText(scenarioItemButtonGO, "ExpandingLine/AuthorGroup/ScenarioAuthors", scenarioData.authors);
                        SetChildText(scenarioItemButtonGO, "HeaderLine/ScenarioLang", scenarioData.language);
                        SetChildText(scenarioItemButtonGO, "HeaderLine/ScenarioRegion", scenarioData.region);
                        SetChildText(scenarioItemButtonGO, "HeaderLine/ScenarioVersion", scenarioData.version + "");

                        /* initialise stars */
                        Transform ratingsTransform = scenarioItemButtonGO.transform.Find("HeaderLine/Rating");
                        ClearTransform(ratingsTransform);

                        // Always five stars: a star is gold while rating exceeds its zero-based
                        // position, so rating 3 gives three gold and two silver.
                        for (int star = 0; star < 5; star++)
                        {
                            if (scenarioData.rating > star)
                            {
                                Instantiate(goldStarPrefab, ratingsTransform, false);
                            }
                            else
                            {
                                Instantiate(silverStarPrefab, ratingsTransform, false);
                            }
                        }
                    }
                    else //scenario cannot be played by this user
                    {
                        // Clicking a locked row shows the purchase prompt instead of loading.
                        newItemButton.onClick.AddListener(delegate
                        {
                            DisplayPurchasePrompt();
                        });

                        // The locked prefab keeps its labels and rating directly under the row
                        // rather than under HeaderLine, and no authors or share link are set for
                        // it.
                        SetChildText(scenarioItemButtonGO, "ScenarioName", scenarioData.scenarioName);
                        SetChildText(scenarioItemButtonGO, "ScenarioDesc", scenarioData.desc);
                        SetChildText(scenarioItemButtonGO, "ScenarioLang", scenarioData.language);
                        SetChildText(scenarioItemButtonGO, "ScenarioRegion", scenarioData.region);
                        SetChildText(scenarioItemButtonGO, "ScenarioVersion", scenarioData.version + "");

                        /* initialise stars */
                        Transform ratingsTransform = scenarioItemButtonGO.transform.Find("Rating");
                        ClearTransform(ratingsTransform);

                        for (int star = 0; star < 5; star++)
                        {
                            if (scenarioData.rating > star)
                            {
                                Instantiate(goldStarPrefab, ratingsTransform, false);
                            }
                            else
                            {
                                Instantiate(silverStarPrefab, ratingsTransform, false);
                            }
                        }
                    }
                }
            }

            // index is one past the last row built, or the page start if nothing was built; 0
            // happens only on page 0 with an empty list.
            BuildPagination(index);

            // StartCoroutine fails on an inactive GameObject in Unity, so the layout coroutine
            // runs only when the list is active.
            if (gameObject.activeInHierarchy) StartCoroutine(DisableScrollViewLayoutElements());
        }

        /// <summary>
        /// Adds either the not-found marker or a grid of page buttons below the rows; j only
        /// decides which of the two.
        /// </summary>
        protected void BuildPagination(int j)
        {
            if (j == 0)
            {
                Instantiate(noScenariosFoundPrefab, transform, false);
                return;
            }

            // The pagination row is a child of the list transform, laid out as 40x40 cells with
            // 6-unit spacing, six per row, shifted 60 units left by the negative padding.
            GameObject paginationGroup = Instantiate(new GameObject(), transform, false);
            GridLayoutGroup grid = paginationGroup.AddComponent<GridLayoutGroup>();

            grid.spacing = new Vector2(6f, 6f);
            grid.cellSize = new Vector2(40f, 40f);
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = 6;
            grid.padding.left = -60;
            // Cleared so the click handlers only walk outlines of the buttons built in this pass.
            paginationButtonHighlights.Clear();
            // Button count is Count / paginationLimit + 1 by integer division; 45 scenarios with
            // limit 20 give buttons labelled 1, 2 and 3.
            for (int i = 0; i <= (menu.filteredScenarios.Count / paginationLimit); i++)
            {
                GameObject paginationButtonGO = Instantiate(paginationButtonPrefab, paginationGroup.transform, false);
                // The object name holds the zero-based page index, and the click handler matches
                // outlines against it, while the label shows it one-based.
                paginationButtonGO.name = i.ToString();
                SetChildText(paginationButtonGO, "Text", (i+1).ToString());
                var highlight = paginationButtonGO.AddComponent<Outline>();
                highlight.useGraphicAlpha = false;
                highlight.effectDistance = new Vector2(2f, -2f);
                highlight.enabled = false;
                paginationButtonHighlights.Add(highlight);
                // Create a button
                Button paginationButton = paginationButtonGO.GetComponent<Button>();
                paginationButton.onClick.AddListener(delegate
                {
                    // The page is read back from the label, so label "3" gives pageIndex 2.
                    int pageIndex = int.Parse(paginationButton.GetComponentInChildren<Text>().text) - 1;
                    currentPage = pageIndex;
                    PopulateScenarios();
                    // After the rebuild, only the outline whose object name equals the chosen
                    // index stays enabled.
                    foreach (Outline o in paginationButtonHighlights)
                    {
                        Debug.Log("Does " + o.gameObject.name + " match " + pageIndex);
                        if (o.gameObject.name == pageIndex.ToString())
                            o.enabled = true;
                        else
                            o.enabled = false;
                    }
                });
                // Marks the current page as each button is built, so the highlight is right even
                // when the rebuild did not come from a click.
                if(currentPage == i)
                    paginationButtonGO.GetComponent<Outline>().enabled = true;
            }
        }


        protected void DisplayPurchasePrompt()
        {
            // The strings are localisation keys; confirm runs PurchaseNow and cancel does nothing.
            Menu.OpenConfirmBox("ConfirmBox/Locked Scenario Title", "ConfirmBox/Locked Scenario Message", "ConfirmBox/Purchase Button", "Menus/Generic/Cancel", PurchaseNow, () => { });
        }

        /// <summary>
        /// Virtual so a subclass may send users elsewhere; by default it opens ServerUrl + "buy"
        /// through the website login.
        /// </summary>
        protected virtual void PurchaseNow()
        {
            Globals.webserverManager.WebsiteLogin(Globals.webserverManager.ServerUrl + "buy");
        }
    }
}

/*
 * Refreshes the weighing screen on each timer tick and resets scan and tare state between task
 * items. The tick reads either the item count or the net weight and sizes and colours a progress
 * label from it. It also shows the weight as a percentage when required, watches for the container
 * being taken off mid-weighing, blinks the scan prompts and arrow images every 20 ticks, and turns
 * changes of the extra key into F8 or F9 key presses. An Interlocked flag skips a tick while an
 * earlier one is still inside the body, which can happen because the body opens modal dialogs that
 * keep pumping timer messages. ResetMaterialMatch either redoes only the tare for a repeat item of
 * the same material, or clears the match flags and picks the instruction text from the weigh mode.
 * Both methods share the global settings in InitGlobalVars, and the tick keeps its own counters
 * RemoveWarn, RemoveTimer and ReflashTimer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Management;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DataAccess;
using System.Drawing.Imaging;
using System.Windows.Forms.Design;
using IND880.Advance.APIClient;
using IxteTix;
using System.Security.Cryptography;

namespace WELTADOR.Gui
{
    public partial class Form_weight : GuiBaseForm
    {
        /// <summary>
        /// Handles the Tick event of the Timer1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>

        protected virtual void Timer1_Tick(object sender, EventArgs e)
        {
            // This call sits before the re-entry guard, so it runs on every tick, even when the
            // body below is skipped.
            CheckLockEvent(Timer1);
            if (Interlocked.Exchange(ref enter_timer_flag, 1) == 0)
            {
                int dir;
                int k;
                string weight;
                int progress_width;
                Color progressbarcolor;
                // ShowProgressBar sets dir through ref; 1 or 2 makes one arrow image blink below,
                // and any other value restores the images.
                dir = 0;
                progressbarcolor = new System.Drawing.Color();
                // Settings are stored as strings, so the mode is compared with "100"; in that
                // counting mode the count replaces the net weight everywhere below.
                if (InitGlobalVars.InitCommonVars.g_WeighMode == 100.ToString()) weight = total_count.ToString();
                else weight = GetScaleDisplayNet();
                // Returns the fill width and sets the colour and direction through the ref
                // arguments.
                progress_width = InitGlobalVars.InitCommonVars.ShowProgressBar(weight, ref progressbarcolor, ref dir);
                // Label21 is the fill drawn inside progressBar1, so its width is capped: a
                // returned 350 with a 300-wide bar becomes 300.
                if (progress_width > progressBar1.Width) progress_width = progressBar1.Width;
                // Assigning only on change avoids resizing and repainting the label on every tick.
                if (Label21.Width != progress_width || progressbarcolor != Label21.BackColor)
                {
                    Label21.BackColor = progressbarcolor;
                    Label21.Width = progress_width;
                }

                // Hide modes "3" and "4" show the weight as a percentage of g_MaterialWeight
                // instead of a number.
                if ((InitGlobalVars.InitCommonVars.g_HideWeight == "3" || InitGlobalVars.InitCommonVars.g_HideWeight == "4") &&
                    InitGlobalVars.InitCommonVars.IsNumber(weight))
                {
                    // Example: weight "12.5" and material weight "50" give 100*12.5/50 = 25, shown
                    // as "25%"; the int cast truncates, so 24.9 becomes 24.
                    k = (int)(100.0f * Double.Parse(weight) / Double.Parse(InitGlobalVars.InitCommonVars.g_MaterialWeight));
                    InitGlobalVars.InitCommonVars.g_HideWeightValue = k.ToString() + "%";
                }

                // Container-removal watching runs only in step-lock mode "2", once every enabled
                // material and batch match is done and the weight is numeric.
                if (InitGlobalVars.InitCommonVars.g_StepLock == "2" &&
                    (InitGlobalVars.InitCommonVars.g_MaterialMatch == "0" || InitGlobalVars.InitCommonVars.g_MaterialMatchFlag) &&
                    (InitGlobalVars.InitCommonVars.g_MaterialBatchMatch == "0" || InitGlobalVars.InitCommonVars.g_MaterialBatchMatchFlag) &&
                    InitGlobalVars.InitCommonVars.IsNumber(weight))
                {
                    decimal ScaleNet;
                    ScaleNet = weight_info_m.ChangeDataToD(weight);
                    // Short-circuiting means RemoveTimer only counts ticks that meet the branch's
                    // other conditions, and it is cleared only at zero weight, so the 20 counted
                    // ticks need not be consecutive; 20 positive ticks arm the warning.
                    if (RemoveWarn == 0 && ScaleNet > 0 && ++RemoveTimer >= 20)
                    {
                        RemoveWarn = 1;
                        RemoveTimer = 0;
                    }
                    else if (RemoveWarn == 1 && ScaleNet < 0 && ++RemoveTimer >= 20)//去除容器
                    {
                        // After arming, 20 ticks of negative net weight are taken as the container
                        // having been removed, which opens a popup and then demands confirmation.
                        RemoveWarn = 2;
                        Form_popup.ShowDialog("称量中移除容器,请联系管理员", POPUP_BUTTONS.OK);
                        // Form_select reopens until it returns Yes, so weighing cannot continue
                        // without a confirmation, which is then logged.
                        while (true)
                        {
                            Form_tmp = new Form_select();
                            if (Form_tmp.ShowDialog() == DialogResult.Yes)
                            {
                                // The log entry names the selected users, and its last flag is
                                // true only when g_OnOffLine is "Online" and g_OnOffLineFlag is
                                // set.
                                DataAccess.log_info.Insert(new LogInfo("移除报警", String.Format("容器移除报警,{0}确认",
                                        InitGlobalVars.InitCommonVars.g_Select_Grade_User),
                                        (InitGlobalVars.InitCommonVars.g_Select_User),
                                         (InitGlobalVars.InitCommonVars.g_Select_Check_User)),
                                        true,
                                    InitGlobalVars.InitCommonVars.g_OnOffLine == "Online" && InitGlobalVars.InitCommonVars.g_OnOffLineFlag);
                                break;
                            }
                        }                    
                        // Back to state 0, so a new positive reading must arm the warning before
                        // it can fire again.
                        RemoveTimer = RemoveWarn = 0;
                    }
                    else if (ScaleNet == 0)
                    {                       
                        // A net weight of exactly zero resets the removal state machine at any
                        // stage.
                        RemoveTimer = RemoveWarn = 0;
                    }
                }

                // Runs once every 20 ticks; toggling Visible at this rate is what makes the
                // prompts and arrows blink.
                if (++ReflashTimer >= 20)
                {
                    ReflashTimer = 0;
                    // Prompt priority: material scan first, then batch scan, and only after both
                    // is keypad focus given.
                    if (InitGlobalVars.InitCommonVars.g_MaterialMatch != "0" && !InitGlobalVars.InitCommonVars.g_MaterialMatchFlag)
                    {
                        Label10.Visible = false;
                        Label9.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL9_SCAN);
                        Label9.Visible = Label9.Visible ? false : true;
                        // In test-scale mode "Y" the focus is left where it is.
                        if (testScale != "Y")
                        {
                            TextBox1.Focus();
                        }
                    }
                    else if (InitGlobalVars.InitCommonVars.g_MaterialBatchMatch != "0" && !InitGlobalVars.InitCommonVars.g_MaterialBatchMatchFlag)
                    {
                        Label10.Text = "扫描";
                        Label10.Visible = Label10.Visible ? false : true;
                        if (testScale != "Y")
                        {
                            TextBox2.Focus();
                        }
                    }
                    else if (InitGlobalVars.InitCommonVars.g_MaterialMatch != "0" &&
                        InitGlobalVars.InitCommonVars.g_MaterialMatchFlag &&
                            (InitGlobalVars.InitCommonVars.g_MaterialBatchMatch == "0" || InitGlobalVars.InitCommonVars.g_MaterialBatchMatchFlag)
                        )
                        if (testScale != "Y")
                        {
                            // The unbraced if above nests here, so keypad focus is set only when
                            // the material match is enabled, done, and the batch match is
                            // satisfied.
                            softKeyControl1.Focus();
                        }
                    // With dir 0 the last branch shows all three images again, so an image left
                    // hidden mid-blink does not stay hidden.
                    if (dir == 1)
                    {
                        pictureBox1.Visible = pictureBox1.Visible ? false : true;
                    }
                    else if (dir == 2)
                    {
                        pictureBox3.Visible = pictureBox3.Visible ? false : true;
                    }
                    else if (!(pictureBox1.Visible == true && pictureBox2.Visible == false) || pictureBox3.Visible == true)
                    {
                        pictureBox1.Visible = true;
                        pictureBox2.Visible = true;
                        pictureBox3.Visible = true;
                    }
                }

                // The extra key is polled only for key type "0", and only after the enabled
                // matches are satisfied.
                if (InitGlobalVars.InitCommonVars.g_ExtraKeyType == "0" &&
                    (InitGlobalVars.InitCommonVars.g_MaterialMatch == "0" || InitGlobalVars.InitCommonVars.g_MaterialMatchFlag) &&
                        (InitGlobalVars.InitCommonVars.g_MaterialBatchMatch == "0" || InitGlobalVars.InitCommonVars.g_MaterialBatchMatchFlag))
                {
                    var ek = GetExtraKey();

                    // Acting only when the value changes means a held key produces one press, not
                    // one per tick.
                    if (InitGlobalVars.InitCommonVars.g_ExtraKey != ek)
                    {
                        InitGlobalVars.InitCommonVars.g_ExtraKey = ek;
                        if (InitGlobalVars.InitCommonVars.g_ExtraKey == InitGlobalVars.EXTRAKEY.KEY_TARE)
                        {
                            // This Sleep blocks the UI thread for 50 ms before the synthetic key
                            // press and release.
                            Thread.Sleep(50);
                            InitGlobalVars.InitCommonVars.SendVirtualKey_Down(Constants.VK_F8);
                            InitGlobalVars.InitCommonVars.SendVirtualKey_Up(Constants.VK_F8);
                        }
                        else if (InitGlobalVars.InitCommonVars.g_ExtraKey == InitGlobalVars.EXTRAKEY.KEY_ENTER)
                        {
                            Thread.Sleep(50);
                            InitGlobalVars.InitCommonVars.SendVirtualKey_Down(Constants.VK_F9);
                            InitGlobalVars.InitCommonVars.SendVirtualKey_Up(Constants.VK_F9);
                        }
                    }
                }

                // Clears the guard so the next tick can run the body.
                Interlocked.Exchange(ref enter_timer_flag, 0);
            }
        }
        /// <summary>
        /// Resets the material match.
        /// </summary>
        /// <param name="clear">if set to <c>true</c> [clear].</param>
        protected void ResetMaterialMatch(bool clear)
        {
            if (g_TaskProcess.PrevTaskData != null && g_TaskProcess.PrevTaskData.material_code == g_TaskProcess.CurrentTaskData.material_code &&
                g_TaskProcess.CurrentTaskData.weigh_mode != (1).ToString() && g_TaskProcess.PrevTaskData.weigh_mode != "1" && InitGlobalVars.InitCommonVars.g_Line1Setup != "2" &&
                (InitGlobalVars.InitCommonVars.g_SingleRepeatWeight == "1" || InitGlobalVars.InitCommonVars.g_SingleRepeatWeight == "2") && InitGlobalVars.InitCommonVars.g_MaterialMatch != "2")
            {
                // If the barcode passes CheckBarcode, the match flags are left set and only the
                // tare is redone; otherwise both flags are cleared so the operator must scan
                // again.
                if (CheckBarcode(ref InBarcode, true))
                {
                    if (InitGlobalVars.InitCommonVars.g_SingleRepeatWeight == "1")
                    {
                        if (InitGlobalVars.InitCommonVars.g_Line2Setup != "0")
                        {
                            // The label text shows whether the push-button tare succeeded.
                            if (DoScalePushButtonTare(GetActiveScaleNo(), false))
                                Label5.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_ADD);
                            else
                                Label5.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_RETARE);
                        }
                        else if (InitGlobalVars.InitCommonVars.g_DigitalGrade == "2")
                        {
                            DoScaleKeyboardTare(InitGlobalVars.InitCommonVars.GetPresetTare(), false);
                            Label5.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_ADD);
                        }
                        else
                        {
                            // The caller's clear argument decides whether the existing tare is
                            // removed.
                            if (clear) DoScaleClearTare(GetActiveScaleNo(), false);
                            Label5.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_TARE);
                        }
                    }
                    else if (InitGlobalVars.InitCommonVars.g_SingleRepeatWeight == "2")
                    {
                        if (DoScalePushButtonTare(GetActiveScaleNo(), false))
                            Label5.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_ADD);
                        else
                            Label5.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_RETARE);
                    }
                }
                else
                {
                    InitGlobalVars.InitCommonVars.g_MaterialMatchFlag = InitGlobalVars.InitCommonVars.g_MaterialBatchMatchFlag = false;
                    Label5.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_NORMAL);
                }
            }
            else
            {
                // With no material match and no repeat weighing, only a tare is needed and the
                // scan state is left alone.
                if (InitGlobalVars.InitCommonVars.g_MaterialMatch == "0" && InitGlobalVars.InitCommonVars.g_SingleRepeatWeight == "0")
                {
                    if (DoScalePushButtonTare(GetActiveScaleNo(), false))
                        Label5.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_ADD);
                    else
                        Label5.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_RETARE);
                    // Returning here also skips clearing the text boxes at the end; otherwise the
                    // else-if that follows clears the tare only when clear is set and
                    // change_package_flag is not.
                    return;
                }
                else if (clear && !change_package_flag) DoScaleClearTare(GetActiveScaleNo(), false);

                // Only enabled matches are reset; a disabled match ("0") is already treated as
                // satisfied by the checks in the tick.
                if (InitGlobalVars.InitCommonVars.g_MaterialMatch != "0") InitGlobalVars.InitCommonVars.g_MaterialMatchFlag = false;
                if (InitGlobalVars.InitCommonVars.g_MaterialBatchMatch != "0") InitGlobalVars.InitCommonVars.g_MaterialBatchMatchFlag = false;

                Label9.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL9_SCAN);
                Label10.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL9_SCAN);
                Label10.Visible = false;
                // The instruction text follows the weigh mode; modes 1 and 4 to 7 and 100 have
                // their own fixed messages, and any other mode gets the normal text.
                if (InitGlobalVars.InitCommonVars.g_WeighMode == (1).ToString())
                    Label5.Text = string.Format("该物料整取一包免称量({0}/{1}),请先复核物料", g_TaskProcess.CountFinished(), g_TaskProcess.CountTotal());
                else if (InitGlobalVars.InitCommonVars.g_WeighMode == (2).ToString())
                    Label5.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_DIGIT);
                else if (InitGlobalVars.InitCommonVars.g_WeighMode == (4).ToString())
                    Label5.Text = "该物料整包去重,请复核整包物料";
                else if (InitGlobalVars.InitCommonVars.g_WeighMode == (5).ToString())
                {
                    Label5.Text = "该物料不定量,按F4输入称量重量";
                    // Besides the message, weigh mode 5 sends an F4 key press and release.
                    InitGlobalVars.InitCommonVars.SendVirtualKey_Down(Constants.VK_F4);
                    InitGlobalVars.InitCommonVars.SendVirtualKey_Up(Constants.VK_F4);
                }
                else if (InitGlobalVars.InitCommonVars.g_WeighMode == (6).ToString())
                    Label5.Text = "该物料复核物料后,直接称重";
                else if (InitGlobalVars.InitCommonVars.g_WeighMode == (7).ToString())
                    Label5.Text = "该物料扫描去重,请复核物料";
                else if (InitGlobalVars.InitCommonVars.g_WeighMode == (100).ToString())
                    Label5.Text = "该物料计数,直接扫描";
                else
                    Label5.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_NORMAL);
            }
            // Clears both scan boxes for the next item on every path except the early return
            // above.
            TextBox1.Text = "";
            TextBox2.Text = "";
        }
    }
}

/*
 * Maps a customer model onto a Couchbase Lite document. Contact and flag fields go in as strings,
 * body measurements as doubles, and the review and store credit lists as arrays. The caller
 * supplies the document and saves it afterwards. Unlike the cash register mapping, null
 * collections are not skipped but swapped for empty sequences, so both array keys are set on every
 * call.
 */
using System.Linq;
using Couchbase.Lite;
using GalvoLin.Modules;
using Couchbase.Lite.Query;
/// <summary>
/// Copies a CustomerModel onto a caller-supplied document and returns that same document.
/// </summary>
public static class CustomerModelExtensions
{
    /// <summary>
    /// Every key below is written unconditionally, so keys on a reused document are overwritten
    /// with the model's current values, and keys this method does not write are left alone.
    /// </summary>
    public static MutableDocument ToDocument(this GalvoLin.Models.Core.CustomerModel.CustomerModel instance, MutableDocument d)
        {
            d.SetString("type", instance.Type);
            d.SetString("branch_id", instance.BranchId);
            d.SetString("created_date", instance.CreatedDate);
            d.SetString("status", instance.Status);
            d.SetString("updated_date", instance.UpdatedDate);
            d.SetString("address", instance.Address);
            d.SetString("city", instance.City);
            d.SetString("contact", instance.Contact);
            d.SetString("customer_id", instance.CustomerId);
            d.SetString("first_name", instance.FirstName);
            d.SetString("last_name", instance.LastName);
            d.SetString("gender", instance.Gender);
            d.SetString("company_name", instance.CompanyName);
            d.SetString("phone", instance.Phone);
            d.SetString("birthday", instance.Birthday);
            d.SetString("complex", instance.Complex);
            d.SetString("state", instance.State);
            d.SetString("zip_code", instance.ZipCode);
            d.SetString("email", instance.Email);
            d.SetString("urgent_memo", instance.UrgentMemo);
            d.SetString("customer_type", instance.CustomerType);
            d.SetString("hst_exempt", instance.HstExempt);
            d.SetString("pst_exempt", instance.PstExempt);
            d.SetString("exempt1", instance.Exempt1);
            d.SetString("exempt2", instance.Exempt2);
            d.SetString("key_tags", instance.KeyTags);
            d.SetString("customer_class", instance.CustomerClass);
            d.SetString("points_feature", instance.PointsFeature);
            d.SetString("enable_email", instance.EnableEmail);
            d.SetString("promotion", instance.Promotion);
            d.SetString("text_msg", instance.TextMsg);
            // Each measurement goes through GetValueOrDefault, so a missing measurement is stored
            // as 0.0; a reader seeing male_neck = 0 cannot tell a null from a measured zero.
            d.SetDouble("male_neck", instance.MaleNeck.GetValueOrDefault());
            d.SetDouble("male_full_chest", instance.MaleFullChest.GetValueOrDefault());
            d.SetDouble("male_back_chest", instance.MaleBackChest.GetValueOrDefault());
            d.SetDouble("male_bicep", instance.MaleBicep.GetValueOrDefault());
            d.SetDouble("male_wrist", instance.MaleWrist.GetValueOrDefault());
            d.SetDouble("male_thigh", instance.MaleThigh.GetValueOrDefault());
            d.SetDouble("male_knee", instance.MaleKnee.GetValueOrDefault());
            d.SetDouble("male_hips", instance.MaleHips.GetValueOrDefault());
            d.SetDouble("male_blazer_sleeve", instance.MaleBlazerSleeve.GetValueOrDefault());
            d.SetDouble("male_front_chest_area", instance.MaleFrontChestArea.GetValueOrDefault());
            d.SetDouble("male_full_shoulder", instance.MaleFullShoulder.GetValueOrDefault());
            d.SetDouble("male_half_back_lenght", instance.MaleHalfBackLength.GetValueOrDefault());
            d.SetDouble("male_trouser_outseam", instance.MaleTrouserOutseam.GetValueOrDefault());
            d.SetDouble("female_neck", instance.FemaleNeck.GetValueOrDefault());
            d.SetDouble("female_brust", instance.FemaleBrust.GetValueOrDefault());
            d.SetDouble("female_waist", instance.FemaleWaist.GetValueOrDefault());
            d.SetDouble("female_hips", instance.FemaleHips.GetValueOrDefault());
            d.SetDouble("female_neck_heel", instance.FemaleNeckHeel.GetValueOrDefault());
            d.SetDouble("female_bicep", instance.FemaleBicep.GetValueOrDefault());
            d.SetDouble("female_forearm", instance.FemaleForearm.GetValueOrDefault());
            d.SetDouble("female_wrist", instance.FemaleWrist.GetValueOrDefault());
            d.SetDouble("female_arm_length", instance.FemaleArmLength.GetValueOrDefault());
            d.SetDouble("female_over_brust", instance.FemaleOverBrust.GetValueOrDefault());
            d.SetDouble("female_shoulder_seam", instance.FemaleShoulderSeam.GetValueOrDefault());
            d.SetDouble("female_under_bust", instance.FemaleUnderBust.GetValueOrDefault());
            d.SetString("last_sale_old", instance.LastSaleOld);
            // The ?? swaps a null CustomerReviews for Enumerable.Empty, so ToMutableArray always
            // gets a sequence. customer_reviews is then always set, never left absent or holding a
            // list from an earlier save. Store credit entries get the same treatment on the next
            // line.
            d.SetArray("customer_reviews", (instance.CustomerReviews ?? Enumerable.Empty<GalvoLin.Models.Core.CustomerModel.CustomerReview>()).ToMutableArray());
            d.SetArray("store_credit", (instance.StoreCredit ?? Enumerable.Empty<GalvoLin.Models.Core.CustomerModel.StoreCredit>()).ToMutableArray());
            // cust_store_credit is copied from its own property and is not computed from the
            // store_credit array above; a null becomes 0.0.
            d.SetDouble("cust_store_credit", instance.CustStoreCredit.GetValueOrDefault());
        return d;
    }
}
